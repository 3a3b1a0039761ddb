/*
 * Tests the Main form from outside through reflection, reading its private controls by field name
 * and invoking its private methods, so renaming those members breaks these tests. Each test gets a
 * fresh form and a random temporary directory, and Dispose removes both. Tests that click buttons
 * first show the form with a timer that closes each modal dialog and records its title. This keeps
 * the clicks from blocking and lets the test check which dialogs appeared.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Image_Spoofer.Tests {
    public class MainTests : IDisposable {
        /// <summary>
        /// Covers private instance and static members, since Field and Call look up non-public
        /// names.
        /// </summary>
        private const BindingFlags Members = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        private readonly Main form = new Main();
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        private readonly List<string> closedDialogs = new List<string>();
        /// <summary>
        /// This is a Windows Forms timer, so it ticks only while a message loop runs, such as a
        /// modal dialog's own loop.
        /// </summary>
        private readonly Timer dialogCloser = new Timer { Interval = 50 };

        private T Field<T>(string name) {
            return (T)typeof(Main).GetField(name, Members).GetValue(form);
        }

        private object Call(string name, params object[] args) {
            return typeof(Main).GetMethod(name, Members).Invoke(form, args);
        }

        // Shows the form as the start does. Its dialogs are modal, so a timer closes each one
        // and keeps its title.
        private void ShowClosingDialogs() {
            dialogCloser.Tick += (s, e) => {
                // Closes at most one dialog per tick and returns right after, so the collection is
                // not enumerated further once it changes.
                foreach (Form open in Application.OpenForms) {
                    if (open != form && open.Visible) {
                        closedDialogs.Add(open.Text);
                        // Clicking the cancel button dismisses the dialog as a user would.
                        if (open.CancelButton != null)
                            open.CancelButton.PerformClick();
                        else
                            open.Close();
                        return;
                    }
                }
            };
            dialogCloser.Start();
            form.Show();
            // Drops any title recorded before the test's own clicks.
            closedDialogs.Clear();
        }

        public void Dispose() {
            dialogCloser.Dispose();
            form.Dispose();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void PathGateFollowsWhetherTheFileExists() {
            string path = Path.Combine(dir, "image.bmp");
            // The file is empty, so only its existence can enable the gated controls.
            File.WriteAllText(path, "");
            Control[] gated = { Field<TextBox>("messageTB"), Field<Button>("hideBTN"), Field<Button>("unveilBTN") };

            Field<TextBox>("pathTB").Text = path;
            Assert.All(gated, c => Assert.True(c.Enabled));

            Field<TextBox>("pathTB").Text = path + ".missing";
            Assert.All(gated, c => Assert.False(c.Enabled));
        }

        [Fact]
        public void HideChangesOnlyTheLowBitsAndUnveilReadsTheMessageBack() {
            // Channels stay in range: j*30 reaches 210, i*40 reaches 200, and 255-j*30 falls to
            // 45.
            Bitmap input = new Bitmap(8, 6);
            for (int i = 0; i < input.Height; i++)
                for (int j = 0; j < input.Width; j++)
                    input.SetPixel(j, i, Color.FromArgb(j * 30, i * 40, 255 - j * 30));

            Field<TextBox>("messageTB").Text = "Secret!";
            Bitmap output = (Bitmap)Call("Hide", input);

            bool changed = false;
            for (int i = 0; i < input.Height; i++) {
                for (int j = 0; j < input.Width; j++) {
                    Color a = input.GetPixel(j, i), b = output.GetPixel(j, i);
                    // Shifting right by 2 drops the two low bits, so Hide may change only those
                    // bits of each channel.
                    Assert.Equal(new[] { a.R >> 2, a.G >> 2, a.B >> 2 }, new[] { b.R >> 2, b.G >> 2, b.B >> 2 });
                    changed |= a != b;
                }
            }
            // Proves the message was actually written and not dropped.
            Assert.True(changed);

            string path = Path.Combine(dir, "image output.bmp");
            output.Save(path);
            Field<TextBox>("pathTB").Text = path;
            Field<TextBox>("messageTB").Text = "";
            ShowClosingDialogs();
            Field<Button>("unveilBTN").PerformClick();

            // StartsWith allows Unveil to read back more characters than were hidden.
            Assert.StartsWith("Secret!", Field<TextBox>("messageTB").Text);
        }

        [Fact]
        public void HideRefusesFromOneCharacterPastTheLongestMessage() {
            string path = Path.Combine(dir, "image.bmp");
            // A 5 by 2 image has 10 pixels; six characters fit and seven raise the warning.
            new Bitmap(5, 2).Save(path);
            Field<TextBox>("pathTB").Text = path;
            ShowClosingDialogs();

            Field<TextBox>("messageTB").Text = new string('a', 7);
            Field<Button>("hideBTN").PerformClick();
            Assert.Equal(new[] { "Image Spoofer Warning" }, closedDialogs);

            closedDialogs.Clear();
            Field<TextBox>("messageTB").Text = new string('a', 6);
            Field<Button>("hideBTN").PerformClick();
            // A dialog still appears on success, but it must not be the warning.
            Assert.NotEmpty(closedDialogs);
            Assert.DoesNotContain("Image Spoofer Warning", closedDialogs);
        }
    }
}
