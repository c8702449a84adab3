/*
 * A window for building an archive program. AddFolder walks each chosen folder and records its
 * subfolders and files under names relative to the folder's parent. Build then copies Dist.exe to
 * the output path and appends the archive after it: each file's bytes, a folder table, a file
 * table and two offsets. AddFolder must run before Build, because Build writes only what the lists
 * hold.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace SFX
{
    /// <summary>
    /// One queued file: realfilename is the path it is read from, imposed is the relative name
    /// stored in the archive, and index is its position in files, which keys starts and sizes in
    /// Build.
    /// </summary>
    public struct filenamer
    {
        public string realfilename;
        public string imposed;
        public int index;
    }

    /// <summary>
    /// Holds the two table offsets that Build writes as the output's last eight bytes, file table
    /// first.
    /// </summary>
    struct trailer
    {
        public int fileoffset;
        public int folderoffset;
    }

    /// <summary>
    /// The builder's window: folders are added to the list, then the archive is built.
    /// </summary>
    public class Form1 : Form
    {
        public ListBox list;
        public Button add;
        public TextBox password;
        public Button build;
        public List<filenamer> files = new List<filenamer>();
        /// <summary>
        /// Relative folder names in the order found; Build stores each file's folder as an index
        /// into this list.
        /// </summary>
        public List<string> folders = new List<string>();

        public Form1()
        {
            this.Text = "SFX";
            this.Width = 450;
            this.Height = 400;

            this.list = new ListBox();
            this.list.SetBounds(12, 12, 410, 270);

            this.add = new Button();
            this.add.Text = "Add folder…";
            this.add.Image = Properties.Resources.folder_v4_24x24x32b;
            this.add.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.add.SetBounds(12, 290, 120, 32);
            this.add.Click += delegate
            {
                FolderBrowserDialog dialog = new FolderBrowserDialog();
                if (dialog.ShowDialog() == DialogResult.OK) AddFolder(dialog.SelectedPath);
            };

            Label label = new Label();
            label.Text = "Password:";
            label.SetBounds(12, 333, 66, 20);
            this.password = new TextBox();
            this.password.PasswordChar = '*';
            this.password.SetBounds(80, 330, 200, 20);

            this.build = new Button();
            this.build.Text = "Build…";
            this.build.Image = Properties.Resources.green_globe_save_603;
            this.build.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.build.SetBounds(302, 324, 120, 32);
            this.build.Click += delegate
            {
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.Filter = "Programs (*.exe)|*.exe";
                if (dialog.ShowDialog() == DialogResult.OK) Build(dialog.FileName);
            };

            this.Controls.Add(this.list);
            this.Controls.Add(this.add);
            this.Controls.Add(label);
            this.Controls.Add(this.password);
            this.Controls.Add(this.build);
        }

        /// <summary>
        /// Adds the folder and every folder under it to the folder table, and a filenamer for
        /// every file under it. Names are relative to the folder's parent.
        /// </summary>
        public void AddFolder(string path)
        {
            path = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar);
            // root is where the relative part begins: for C:\data\photos the parent C:\data has
            // length 7, so root is 8, and the folder is stored as photos and C:\data\photos\a.jpg
            // as photos\a.jpg.
            int root = Path.GetDirectoryName(path).TrimEnd(Path.DirectorySeparatorChar).Length + 1;
            folders.Add(path.Substring(root));
            foreach (string folder in Directory.GetDirectories(path, "*", SearchOption.AllDirectories))
                folders.Add(folder.Substring(root));
            foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
            {
                filenamer named;
                named.realfilename = file;
                named.imposed = file.Substring(root);
                // Read just before the Add, so index always equals the entry's position in files.
                named.index = files.Count;
                files.Add(named);
                list.Items.Add(named.imposed);
            }
        }

        /// <summary>
        /// Writes Dist.exe, the data of each file (encrypted when a password is set), the folder
        /// table, the file table and the trailer.
        /// </summary>
        public void Build(string output)
        {
            // Everything below is appended after this copy, so offsets count the Dist.exe bytes
            // too.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dist.exe"), output, true);
            string check = Dist.Form1.Check(password.Text);
            // An empty check string means files are written unencrypted.
            Aes aes = check == "" ? null : Dist.Form1.Cipher(password.Text);
            int[] starts = new int[files.Count];
            long[] sizes = new long[files.Count];
            using (BinaryWriter writer = new BinaryWriter(new FileStream(output, FileMode.Append)))
            {
                foreach (filenamer named in files)
                {
                    byte[] data = File.ReadAllBytes(named.realfilename);
                    if (aes != null)
                        data = aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
                    starts[named.index] = (int)writer.BaseStream.Position;
                    sizes[named.index] = data.Length;
                    writer.Write(data);
                }

                trailer offsets;
                offsets.folderoffset = (int)writer.BaseStream.Position;
                // Folder table: a count, then each name as a length-prefixed BinaryWriter string.
                writer.Write(folders.Count);
                foreach (string folder in folders)
                    writer.Write(folder);

                offsets.fileoffset = (int)writer.BaseStream.Position;
                writer.Write(files.Count);
                // Each file entry holds its name, folder index, start offset as an int, size as a
                // long, and the check string.
                foreach (filenamer named in files)
                {
                    writer.Write(named.imposed);
                    // IndexOf returns the first match, so a folder added twice maps to its first
                    // entry.
                    writer.Write(folders.IndexOf(Path.GetDirectoryName(named.imposed)));
                    writer.Write(starts[named.index]);
                    writer.Write(sizes[named.index]);
                    writer.Write(check);
                }
                // Written last, so a reader can take the final eight bytes to find both tables.
                writer.Write(offsets.fileoffset);
                writer.Write(offsets.folderoffset);
            }
        }
    }
}
