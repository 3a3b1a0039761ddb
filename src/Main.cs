/*
 * Hides ASCII text in the two lowest bits of each red, green and blue channel of an image, and
 * reads it back, behind a small Windows Forms window. The path box decides whether the message box
 * and both buttons are enabled. Hide checks capacity, walks the pixels row by row writing four bit
 * pairs per message byte, then builds a new bitmap to save. Unveil walks the pixels in the same
 * order, gathers each channel's two low bits and packs them into bytes. Both show the shared
 * progress bar, and the click handler hides and resets it afterwards.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Image_Spoofer {
    public class Main : Form {

        private System.ComponentModel.IContainer components;
        private TextBox pathTB;
        private Button browseBTN;
        private TextBox messageTB;
        private Button hideBTN;
        private Button unveilBTN;
		private ProgressBar progress;


		public Main() {
            InitializeComponent();
        }

        private void Main_Load(object sender, EventArgs e) {
            MessageBox.Show(
                "Please know that if you are using compression-prone image formats (JPEG, PNG) that the message you're trying to hide may or may not be cut short or slightly corrupted.",
                "Image Spoofer Warning",
                MessageBoxButtons.OK,
                MessageBoxIcon.Exclamation
            );
        }

        private void browseBTN_Click(object sender, EventArgs e) {
            OpenFileDialog ofd = new OpenFileDialog {
                Filter = @"JPG files|*.jpg|BMP files|*.bmp|PNG files|*.png",
                CheckFileExists = true,
                CheckPathExists = true,
                Multiselect = false
            };

            if (ofd.ShowDialog() == DialogResult.OK)
                pathTB.Text = ofd.FileName;
        }

        private void hideBTN_Click(object sender, EventArgs e) {
            string path = pathTB.Text;
            string extension = Path.GetExtension(path);
            Bitmap bitmap = (Bitmap)Image.FromFile(path);

            // Each message byte needs four channels and a pixel gives three, so 10 characters need
            // ceil(13.33) = 14 pixels. A message needing as many pixels as the image has, or more,
            // is rejected.
            if (PixelAmountOfString(messageTB.Text) >= (bitmap.Width * bitmap.Height)) {
                MessageBox.Show(
                    "Text too long for image.",
                    "Image Spoofer Warning",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Hand
                );

                // Image.FromFile keeps the file open until the bitmap is disposed, so it is
                // released on this early return too.
                bitmap.Dispose();
                return;
            }

            SaveFileDialog sfd = new SaveFileDialog {
                CheckPathExists = true,
                AddExtension = true,
                InitialDirectory = Directory.GetParent(path).FullName,
                Filter = @"Image file|*" + extension,
                FileName = Path.GetFileNameWithoutExtension(path) + " output" + extension
            };

            // Hide runs only when a target file is chosen. The new bitmap is disposed after
            // saving, and the source is disposed after that.
            if (sfd.ShowDialog() == DialogResult.OK)
                using (Bitmap output = Hide(bitmap))
                    output.Save(sfd.FileName);

            bitmap.Dispose();

			// Hide leaves the bar visible at 100, so the handler resets it here.
			progress.Value = 0;
			progress.Visible = false;
		}

        private void unveilBTN_Click(object sender, EventArgs e) {
            using (Bitmap bitmap = (Bitmap)Image.FromFile(pathTB.Text))
                messageTB.Text = Unveil(bitmap);
			progress.Value = 0;
			progress.Visible = false;
		}

		private void pathTB_TextChanged(object sender, EventArgs e) {
            // Both workers open the path directly, so they can only be started while the path
            // names an existing file.
            bool state = File.Exists(pathTB.Text);
            messageTB.Enabled = state;
            hideBTN.Enabled = state;
            unveilBTN.Enabled = state;
        }

		private Bitmap Hide(Bitmap bitmap) {
			progress.Visible = true;

			// ASCII gives one byte per character, which PixelAmountOfString assumes.
			byte[] messageBytes = Encoding.ASCII.GetBytes(messageTB.Text);

			// Holds three bytes per pixel in R, G, B order, row by row, the same order
			// BitmapFromBytes reads them back in.
			byte[] cInfo = new byte[bitmap.Width * bitmap.Height * 3];

			progress.Value = 33;
			ForceRefresh();

			int msgIndex = 0;
			int k = 0;

			for (int i = 0; i < bitmap.Height; i++) {
				for (int j = 0; j < bitmap.Width; j++) {
					Color pixel = bitmap.GetPixel(j, i);

					// msgIndex counts channels: msgIndex / 4 picks the message byte and msgIndex %
					// 4 picks the bit pair within it. So the first pixel's R, G and B take pairs 0
					// to 2 of byte 0, and the next pixel's R takes pair 3. Once the bytes run out,
					// channels are copied unchanged.
					byte r = (messageBytes.Length > (msgIndex / 4)) ? HideByte(pixel.R, messageBytes[msgIndex / 4], msgIndex % 4) : pixel.R;
					msgIndex++;
					byte g = (messageBytes.Length > (msgIndex / 4)) ? HideByte(pixel.G, messageBytes[msgIndex / 4], msgIndex % 4) : pixel.G;
					msgIndex++;
					byte b = (messageBytes.Length > (msgIndex / 4)) ? HideByte(pixel.B, messageBytes[msgIndex / 4], msgIndex % 4) : pixel.B;
					msgIndex++;

					cInfo[k] = r;
					cInfo[k + 1] = g;
					cInfo[k + 2] = b;
					k += 3;
				}
			}

			progress.Value = 66;
			ForceRefresh();

			Bitmap output = BitmapFromBytes(bitmap.Width, bitmap.Height, cInfo);

			progress.Value = 100;
			ForceRefresh();

			return output;
		}

        private string Unveil(Bitmap bitmap) {
			progress.Visible = true;

			int k = 0;
            byte[] cInfo = new byte[bitmap.Width * bitmap.Height * 3];

			for (int i = 0; i < bitmap.Height; i++) {
                for (int j = 0; j < bitmap.Width; j++) {
                    Color pixel = bitmap.GetPixel(j, i);
                    cInfo[k] = pixel.R;
                    cInfo[k + 1] = pixel.G;
                    cInfo[k + 2] = pixel.B;
                    k = k + 3;
                }
            }

			progress.Value = 25;
			ForceRefresh();

			BitArray bitArray = new BitArray(cInfo);

			// Two bits are kept from every 8-bit channel, so the message bits are a quarter of the
			// full bit count.
			BitArray messageBits = new BitArray(bitArray.Length / 4);
			int messageBitIndex = 0;

			// Each step covers one channel byte. BitArray stores each byte lowest bit first, so
			// bits i and i + 1 are that channel's two low bits. No length is stored, so every
			// channel is decoded, and text after the message comes from the pixels' own low bits.
			for (int i = 0; i < bitArray.Length; i += 8) {
                messageBits[messageBitIndex + 0] = bitArray[i + 0];
                messageBits[messageBitIndex + 1] = bitArray[i + 1];
                messageBitIndex += 2;
            }

			progress.Value = 50;
			ForceRefresh();

			byte[] messageBytes = BitArrayToByteArray(messageBits);

			progress.Value = 75;
			ForceRefresh();

			string message = Encoding.ASCII.GetString(messageBytes);

			progress.Value = 100;
			ForceRefresh();

			return message;
        }

        private static byte BitArrayToByte(BitArray bits) {
            if (bits.Count != 8)
                throw new ArgumentException("bits");

            byte[] bytes = new byte[1];
            bits.CopyTo(bytes, 0);
            return bytes[0];
        }

        private static byte[] BitArrayToByteArray(BitArray bits) {
            // Rounds up to whole bytes; for example, 12 bits give 11 / 8 + 1 = 2 bytes. Bits fill
            // each byte from its lowest bit, matching the order HideByte split them in.
            byte[] ret = new byte[(bits.Length - 1) / 8 + 1];
            bits.CopyTo(ret, 0);

            return ret;
        }

        private static Bitmap BitmapFromBytes(int width, int height, byte[] bytes) {
            Bitmap output = new Bitmap(width, height);

            int k = 0;

            for (int i = 0; i < height; i++) {
                for (int j = 0; j < width; j++) {
                    // FromArgb with three arguments makes each pixel fully opaque, so any alpha in
                    // the source is not carried over.
                    output.SetPixel(j, i, Color.FromArgb(bytes[k], bytes[k + 1], bytes[k + 2]));
                    k += 3;
                }
            }

            return output;
        }

        /// <summary>
        /// Replaces the two lowest bits of original with bits index * 2 and index * 2 + 1 of
        /// curByte. For 'A' (0x41) at index 0 these are 1 and 0, so a channel of 0xFF becomes 0xFD.
        /// </summary>
        private static byte HideByte(byte original, byte curByte, int index) {
            BitArray originalBits = new BitArray(new[] { original });
            BitArray curBits = new BitArray(new[] { curByte });

            originalBits[0] = curBits[index * 2];
            originalBits[1] = curBits[index * 2 + 1];

            return BitArrayToByte(originalBits);
        }

        private static int PixelAmountOfString(string message) {
            return (int)Math.Ceiling(4f / 3 * message.Length);
        }

		private void ForceRefresh() {
			// Hide and Unveil run on the UI thread, so Refresh and DoEvents let the progress bar
			// repaint between their stages.
			Refresh();
			Application.DoEvents();
		}

		protected override void Dispose(bool disposing) {
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Controls that need an image start disabled and the progress bar starts hidden;
        /// pathTB_TextChanged and the two workers change that.
        /// </summary>
        private void InitializeComponent() {
            this.pathTB = new TextBox();
            this.browseBTN = new Button();
            this.messageTB = new TextBox();
            this.hideBTN = new Button();
            this.unveilBTN = new Button();
			this.progress = new ProgressBar();
			this.SuspendLayout();
 
            this.pathTB.Location = new System.Drawing.Point(12, 12);
            this.pathTB.Name = "pathTB";
            this.pathTB.Size = new System.Drawing.Size(408, 20);
            this.pathTB.TabIndex = 0;
            this.pathTB.TextChanged += new EventHandler(this.pathTB_TextChanged);
 
            this.browseBTN.Location = new System.Drawing.Point(426, 12);
            this.browseBTN.Name = "browseBTN";
            this.browseBTN.Size = new System.Drawing.Size(30, 20);
            this.browseBTN.TabIndex = 1;
            this.browseBTN.Text = "...";
            this.browseBTN.UseVisualStyleBackColor = true;
            this.browseBTN.Click += new EventHandler(this.browseBTN_Click);
 
            this.messageTB.Enabled = false;
            this.messageTB.Location = new System.Drawing.Point(12, 38);
            this.messageTB.Multiline = true;
            this.messageTB.Name = "messageTB";
            this.messageTB.ScrollBars = ScrollBars.Vertical;
            this.messageTB.Size = new System.Drawing.Size(444, 222);
            this.messageTB.TabIndex = 2;
 
            this.hideBTN.Enabled = false;
            this.hideBTN.Location = new System.Drawing.Point(12, 266);
            this.hideBTN.Name = "hideBTN";
            this.hideBTN.Size = new System.Drawing.Size(219, 23);
            this.hideBTN.TabIndex = 3;
            this.hideBTN.Text = "Hide";
            this.hideBTN.UseVisualStyleBackColor = true;
            this.hideBTN.Click += new EventHandler(this.hideBTN_Click);
 
            this.unveilBTN.Enabled = false;
            this.unveilBTN.Location = new System.Drawing.Point(237, 266);
            this.unveilBTN.Name = "unveilBTN";
            this.unveilBTN.Size = new System.Drawing.Size(219, 23);
            this.unveilBTN.TabIndex = 4;
            this.unveilBTN.Text = "Unveil";
            this.unveilBTN.UseVisualStyleBackColor = true;
            this.unveilBTN.Click += new EventHandler(this.unveilBTN_Click);

			this.progress.Location = new System.Drawing.Point(81, 140);
			this.progress.Name = "progress";
			this.progress.Size = new System.Drawing.Size(300, 17);
			this.progress.TabIndex = 5;
			this.progress.Visible = false;

			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(468, 300);
			this.Controls.Add(this.progress);
			this.Controls.Add(this.unveilBTN);
            this.Controls.Add(this.hideBTN);
            this.Controls.Add(this.messageTB);
            this.Controls.Add(this.browseBTN);
            this.Controls.Add(this.pathTB);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "Main";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Image Spoofer";
            this.Load += new EventHandler(this.Main_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
