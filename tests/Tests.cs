/*
 * Builds a small folder tree in a temporary directory, packs it with the SFX builder form, and
 * opens the result with the Dist extractor form to check listing, refusal of bad input, encryption
 * and byte-exact extraction. BuildArchive and AssertExtracted share the work path, so each test
 * that extracts compares against the same tree it just packed.
 */
using System;
using System.IO;
using Xunit;

namespace Tests
{
    public class ArchiveTests
    {
        /// <summary>
        /// Dist.exe is expected next to the test assemblies in this base directory.
        /// </summary>
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// A fresh Guid gives each test class instance its own folder, so tests never see each
        /// other's files.
        /// </summary>
        readonly string work = Path.Combine(Path.GetTempPath(), "sfx-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Makes work/app with a.txt, sub/b.bin and an empty folder, and builds it with SFX.Form1.
        /// </summary>
        string BuildArchive(string password)
        {
            Directory.CreateDirectory(Path.Combine(work, "app", "sub"));
            Directory.CreateDirectory(Path.Combine(work, "app", "empty"));
            File.WriteAllText(Path.Combine(work, "app", "a.txt"), "plain text at the top");
            File.WriteAllBytes(Path.Combine(work, "app", "sub", "b.bin"), new byte[] { 0, 1, 2, 255, 254 });
            SFX.Form1 builder = new SFX.Form1();
            builder.AddFolder(Path.Combine(work, "app"));
            builder.password.Text = password;
            string archive = Path.Combine(work, "out.exe");
            builder.Build(archive);
            return archive;
        }

        /// <summary>
        /// Besides comparing both files, this checks that the empty folder was recreated, which
        /// only the folder table can produce since no file lives in it.
        /// </summary>
        static void AssertExtracted(string target, string source)
        {
            Assert.Equal(File.ReadAllBytes(Path.Combine(source, "app", "a.txt")), File.ReadAllBytes(Path.Combine(target, "app", "a.txt")));
            Assert.Equal(new byte[] { 0, 1, 2, 255, 254 }, File.ReadAllBytes(Path.Combine(target, "app", "sub", "b.bin")));
            Assert.True(Directory.Exists(Path.Combine(target, "app", "empty")));
        }

        [Fact]
        public void DistAloneListsNothing()
        {
            Dist.Form1 form = new Dist.Form1(Path.Combine(Bin, "Dist.exe"));
            Assert.Empty(form.list.Items);
        }

        [Fact]
        public void EmptyDestinationIsRefusedAndWritesNothing()
        {
            Dist.Form1 form = new Dist.Form1(BuildArchive(""));
            form.destination.Text = " ";
            // A fresh empty current directory would catch any file written through a relative path
            // built from the blank destination.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(work, "cwd")).FullName;
            Assert.Throws<ArgumentException>(() => form.Extract());
            Assert.Empty(Directory.GetFileSystemEntries(Environment.CurrentDirectory));
        }

        [Fact]
        public void RoundTripWithoutPassword()
        {
            Dist.Form1 form = new Dist.Form1(BuildArchive(""));
            // The builder writes out.exe into work, so the default destination is work itself.
            Assert.Equal(work, form.destination.Text);
            // Two rows for two files; the empty folder adds no row.
            Assert.Equal(2, form.list.Items.Count);
            string target = Path.Combine(work, "to");
            form.destination.Text = target;
            form.Extract();
            AssertExtracted(target, work);
        }

        [Fact]
        public void PasswordEncryptsAndIsChecked()
        {
            string archive = BuildArchive("secret");
            string bytes = BitConverter.ToString(File.ReadAllBytes(archive));
            // The hex text of the whole archive must not contain the hex text of a.txt, showing
            // its bytes are not stored in plain form.
            Assert.DoesNotContain(BitConverter.ToString(File.ReadAllBytes(Path.Combine(work, "app", "a.txt"))), bytes);

            Dist.Form1 form = new Dist.Form1(archive);
            string target = Path.Combine(work, "to");
            form.destination.Text = target;
            form.password.Text = "wrong";
            Assert.Throws<ArgumentException>(() => form.Extract());
            // The wrong password fails before Extract creates any folder.
            Assert.False(Directory.Exists(target));

            // The same form, already read, is reused for the successful extraction.
            form.password.Text = "secret";
            form.Extract();
            AssertExtracted(target, work);
        }
    }
}
