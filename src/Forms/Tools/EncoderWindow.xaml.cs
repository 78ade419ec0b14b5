/*
 * Tool window that inverts every byte of every file in a chosen folder, in place. Because the
 * change undoes itself, running it twice on a folder gives back the original bytes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace VALNEBEX.Forms.Tools
{
    /// <summary>
    /// Логика взаимодействия для EncoderWindow.xaml
    /// </summary>
    public partial class EncoderWindow : Window
    {
        public EncoderWindow()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            // Only files directly in the chosen folder are processed, not subfolders. The "DONE"
            // box appears whether or not a folder was picked.
            if (fbd.ShowDialog().ToString() =="OK")
            {
                string[] fileEntries = System.IO.Directory.GetFiles(fbd.SelectedPath);
                foreach (string item in fileEntries)
                {
                    EncodeFile(item);
                }
            }
            System.Windows.Forms.MessageBox.Show("DONE");
        }

        /// <summary>
        /// Encodes a file by inverting every bit of its content
        /// </summary>
        /// <param name="fileName"></param>
        public static void EncodeFile(String fileName)
        {
            // Each file is read into memory whole and then overwritten. Any exception is caught
            // and dropped, so the caller's loop goes on to the next file.
            try
            {
                byte[] bytes = System.IO.File.ReadAllBytes(fileName);
                for (int i = 0; i < bytes.Length; i++)
                {
                    int b = bytes[i];
                    // XOR with 0xFF flips all eight bits, for example 0x3C becomes 0xC3, and 0xC3
                    // becomes 0x3C again.
                    int b2 = (b) ^ 0xFF;
                    bytes[i] = (byte)b2;
                }
                System.IO.File.WriteAllBytes(fileName, bytes);
            }
            catch (Exception)
            {

            }
            
        }
    }
}
