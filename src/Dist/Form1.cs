/*
 * Reads an archive whose tail holds a folder table and a file table, lists its entries in a grid,
 * and writes them out under a chosen folder. The constructor builds the controls and then calls
 * Read, which fills folders, items and the list rows in the same order. Extract later reuses those
 * collections together with the archive path, so Read must run first. Check and Cipher turn the
 * typed password into the stored check string and into the AES key and IV.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace Dist
{
    /// <summary>
    /// The extractor's window: lists the entries appended to the archive and extracts them.
    /// </summary>
    public class Form1 : Form
    {
        public ListView list;
        public TextBox destination;
        public TextBox password;
        public Button extract;
        /// <summary>
        /// One entry per file table record, in the same order as the rows of list, so each item's
        /// detail.virtual_index equals its row index.
        /// </summary>
        public List<item_set> items = new List<item_set>();
        /// <summary>
        /// Relative folder paths from the folder table; file records refer to them by position, and
        /// Extract creates each one, including folders that hold no file.
        /// </summary>
        public List<string> folders = new List<string>();
        public string archive;

        /// <summary>
        /// With no argument the running executable is read as the archive, so the entries must be
        /// appended to the extractor itself.
        /// </summary>
        public Form1() : this(Application.ExecutablePath) { }

        public Form1(string archive)
        {
            this.archive = archive;
            this.Text = "Extract";
            this.Width = 450;
            this.Height = 400;

            this.list = new ListView();
            this.list.View = View.Details;
            this.list.SetBounds(12, 12, 410, 260);
            this.list.Columns.Add("Name", 150);
            this.list.Columns.Add("Folder", 170);
            this.list.Columns.Add("Size", 80);

            Label label = new Label();
            label.Text = "To:";
            label.SetBounds(12, 283, 70, 20);
            this.destination = new TextBox();
            this.destination.SetBounds(90, 280, 332, 20);
            // The default target is the folder that holds the archive.
            this.destination.Text = Path.GetDirectoryName(Path.GetFullPath(archive));

            Label passwordLabel = new Label();
            passwordLabel.Text = "Password:";
            passwordLabel.SetBounds(12, 309, 70, 20);
            this.password = new TextBox();
            this.password.PasswordChar = '*';
            this.password.SetBounds(90, 306, 200, 20);

            this.extract = new Button();
            this.extract.Text = "Extract";
            this.extract.SetBounds(347, 304, 75, 23);
            this.extract.Click += delegate
            {
                // Only ArgumentException, thrown for a blank destination or a wrong password,
                // becomes a message box; other exceptions are not caught here.
                try { Extract(); }
                catch (ArgumentException ex) { MessageBox.Show(ex.Message, this.Text); }
            };

            this.Controls.Add(this.list);
            this.Controls.Add(label);
            this.Controls.Add(this.destination);
            this.Controls.Add(passwordLabel);
            this.Controls.Add(this.password);
            this.Controls.Add(this.extract);
            // Runs last so the list control exists before rows are added to it.
            Read();
        }

        /// <summary>
        /// Reads the folder and file tables through the trailer. A file with no valid trailer
        /// (Dist.exe alone) leaves the lists empty.
        /// </summary>
        void Read()
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(archive)))
            {
                long length = reader.BaseStream.Length;
                // A file shorter than the trailer cannot hold one and leaves both lists empty.
                if (length < 8) return;
                // The trailer is the last 8 bytes: the file table offset, then the folder table
                // offset, each a little-endian Int32.
                reader.BaseStream.Position = length - 8;
                int fileoffset = reader.ReadInt32();
                int folderoffset = reader.ReadInt32();
                // Accepts the trailer only when 0 < folder offset < file offset <= length - 8; a
                // 100 byte file with offsets 40 and 60 passes, while an offset of zero or below
                // leaves both lists empty.
                if (folderoffset <= 0 || fileoffset <= folderoffset || fileoffset > length - 8) return;

                reader.BaseStream.Position = folderoffset;
                // Each table starts with an Int32 count followed by that many records; folder
                // names are length-prefixed strings.
                for (int count = reader.ReadInt32(), i = 0; i < count; i++)
                    folders.Add(reader.ReadString());

                reader.BaseStream.Position = fileoffset;
                for (int count = reader.ReadInt32(), i = 0; i < count; i++)
                {
                    item_set item = new item_set();
                    item.Name = reader.ReadString();
                    // The folder is stored as an index into folders, which is why the folder table
                    // is read first.
                    item.folder = folders[reader.ReadInt32()];
                    // actual_index is the byte offset of the entry's data in the archive, and size
                    // is the number of stored bytes that Extract reads from there.
                    item.actual_index = reader.ReadInt32();
                    item.size = reader.ReadInt64();
                    // Holds the Check string of the archive's password, or an empty string for an
                    // unprotected entry.
                    item.Password = reader.ReadString();
                    item.detail.virtual_index = list.Items.Count;
                    item.detail.Name = Path.GetFileName(item.Name);
                    items.Add(item);
                    list.Items.Add(new ListViewItem(new string[] { item.detail.Name, item.folder, item.size.ToString() }));
                }
            }
        }

        /// <summary>
        /// Makes every folder under the destination, then writes each file, showing ProgressForm.
        /// An empty destination or a wrong password throws before anything is written.
        /// </summary>
        public void Extract()
        {
            string target = destination.Text.Trim();
            if (target == "")
                throw new ArgumentException("Choose a destination folder.");
            // Every protected entry must carry the same check as the typed password; this loop
            // runs before any folder is made, so a wrong password leaves the disk unchanged.
            string check = Check(password.Text);
            foreach (item_set item in items)
                if (item.Password != "" && item.Password != check)
                    throw new ArgumentException("The password is wrong.");

            // aes stays null only when the typed password is empty, and then any protected entry
            // has already failed the check above, so the decrypt below never sees null.
            Aes aes = check == "" ? null : Cipher(password.Text);

            ProgressForm progress = new ProgressForm();
            bool cancelled = false;
            progress.Cancel.Click += delegate { cancelled = true; };
            progress.labelLocation.Text = "To: " + target;
            progress.progressbar.Maximum = items.Count;
            progress.progressbar.Step = 1;
            progress.Show();
            try
            {
                foreach (string folder in folders)
                    Directory.CreateDirectory(Path.Combine(target, folder));
                using (BinaryReader reader = new BinaryReader(File.OpenRead(archive)))
                    foreach (item_set item in items)
                    {
                        // Pumps window messages so the progress form repaints and a Cancel click
                        // can set cancelled; cancelling stops before the next file and keeps files
                        // already written.
                        Application.DoEvents();
                        if (cancelled) break;
                        progress.labelCurrentFile.Text = "Current: " + item.detail.Name;
                        // item.Name is a relative path, so the file lands in a folder created
                        // above.
                        item.detail.FullName = Path.Combine(target, item.Name);
                        // One reader serves all entries; each seeks to its own offset.
                        reader.BaseStream.Position = item.actual_index;
                        byte[] data = reader.ReadBytes((int)item.size);
                        if (item.Password != "")
                            data = aes.CreateDecryptor().TransformFinalBlock(data, 0, data.Length);
                        File.WriteAllBytes(item.detail.FullName, data);
                        progress.progressbar.PerformStep();
                    }
            }
            finally
            {
                // Runs even when a write throws, so the progress form does not stay open.
                progress.Close();
            }
        }

        /// <summary>
        /// The password check of the archive format: "" without a password. SFX writes the same.
        /// </summary>
        public static string Check(string password)
        {
            // An empty password maps to an empty string so it matches unprotected entries; any
            // other becomes the Base64 text of its UTF-8 SHA-256 hash, 44 characters long.
            return password == "" ? "" : Convert.ToBase64String(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(password)));
        }

        /// <summary>
        /// The AES key and IV of the archive format, derived from the password. SFX encrypts with the same.
        /// </summary>
        public static Aes Cipher(string password)
        {
            Aes aes = Aes.Create();
            // PBKDF2 with a fixed salt, so the same password always yields the same bytes and the
            // builder can derive the identical key without storing it.
            Rfc2898DeriveBytes derived = new Rfc2898DeriveBytes(password, Encoding.UTF8.GetBytes("SFX salt"));
            // The first 32 derived bytes become a 256-bit key and the next 16 the IV, so the order
            // of these two calls matters.
            aes.Key = derived.GetBytes(32);
            aes.IV = derived.GetBytes(16);
            return aes;
        }
    }
}
