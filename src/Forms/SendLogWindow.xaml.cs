/*
 * Collects the user's name, phone, e-mail, car and problem description, zips the application data
 * directory and e-mails the archive with those details over SMTP. Before zipping, the current
 * application log writer is closed and its file encoded, and afterwards a fresh timestamped log is
 * opened in its place. The firstSend flag makes only the first click build the zip, so a retry
 * after a failed send reuses the same archive. Error, warning and success messages all reuse one
 * MsgWindow, and the parent is dimmed while this window is open.
 */
using VALNEBEX.Common;
using VALNEBEX.Data;
using VALNEBEX.Forms.Tools;
using System;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace VALNEBEX.Forms
{
    public partial class SendLogWindow : Window
    {
        /// <summary>
        /// Bound from the XAML through DataContext; a send goes ahead only when all five properties
        /// are non-empty.
        /// </summary>
        private class BindingContext
        {
            public string name { get; set; }
            public string tel { get; set; }
            public string email { get; set; }
            public string car { get; set; }
            public string desc { get; set; }
        }

        Window parent;
        BindingContext bCtx;
        /// <summary>
        /// Stays true until a send fails, so later clicks skip deleting, encoding and compressing
        /// and only try the mail again.
        /// </summary>
        bool firstSend;

        public SendLogWindow(Window parent)
        {
            this.parent = parent;
            this.parent.Opacity = 0.4;
            firstSend = true;

            InitializeComponent();

            bCtx = new BindingContext();
            DataContext = bCtx;
        }

        private void sendLogWindow_Closed(object sender, EventArgs e)
        {
            parent.Opacity = 1;
        }

        private void butClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void butSend_Click(object sender, RoutedEventArgs e)
        {
            MsgWindow infWin = new MsgWindow(this)
            {
                Width = 300,
                Height = 120
            };
            infWin.setButtons(false, true, false, false, false);

            // IsNullOrEmpty lets whitespace-only fields pass, so a single space counts as filled
            // in.
            if (string.IsNullOrEmpty(bCtx.name) || string.IsNullOrEmpty(bCtx.tel) || string.IsNullOrEmpty(bCtx.email) || string.IsNullOrEmpty(bCtx.car) || string.IsNullOrEmpty(bCtx.desc))
            {
                infWin.labTitle.Content = DictHelper.GetString("warning");
                infWin.labMsg.Text = DictHelper.GetString("please_fill_in_all_fields");
                infWin.ShowDialog();
                return;
            }

            // The archive is written inside dataDir, the same directory being compressed, so the
            // existing file is deleted first to keep an old archive out of the new one.
            string zipPath = Settings.currentSettings.dataDir + "\\valnebex.zip";

            string compressError = null;
            if (firstSend)
            {
                // Usunięcie pliku w przypadku jego istnienia
                if (File.Exists(zipPath))
                    File.Delete(zipPath);

                // Closing the writer flushes and releases the log file before it is encoded and
                // zipped. Settings.logApp then stays closed until a new writer replaces it further
                // down.
                Settings.logApp.Close();
                EncoderWindow.EncodeFile(Settings.logAppPath);
                try
                {
                    Settings.CompressDirectory(Settings.currentSettings.dataDir, zipPath);
                }
                catch (Exception ex)
                {
                    compressError = ex.Message;
                    infWin.labTitle.Content = DictHelper.GetString("error");
                    infWin.labMsg.Text = ex.Message;
                    infWin.ShowDialog();
                    
                }
                // A new log is opened whether or not compression succeeded, named logApp_ plus the
                // 14-digit local time (year down to seconds) under ApplicationData\VALNEBEX, and
                // any compression error is written to it.
                Settings.logAppPath = string.Format("{0}\\VALNEBEX\\logApp_{1:yyyyMMddHHmmss}.txt", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), DateTime.Now);
                Settings.logApp = new StreamWriter(Settings.logAppPath);
                if (compressError != null)
                    Settings.logApp.WriteLine(string.Format("ERROR {0:yyyy-MM-dd HH:mm:ss} [SendLog]\r\n{1}", DateTime.Now, compressError));
            }

            // If compression failed or produced no zip, nothing is sent and the window closes
            // after the error box; a partial zip is deleted by the next first send.
            if (compressError == null && File.Exists(zipPath))
            {
                // Port 587 with EnableSsl, and a 20000 ms timeout, so an unreachable server shows
                // the failure message after about 20 seconds.
                SmtpClient smtpClient = new SmtpClient();
                smtpClient.Port = 587;
                smtpClient.Host = "smtp.cal.pl";
                smtpClient.EnableSsl = true;
                smtpClient.Timeout = 20000;
                smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                smtpClient.UseDefaultCredentials = false;
                // The mailbox password comes from the settings file, not from the program.
                smtpClient.Credentials = new NetworkCredential("log@mail.example", Settings.currentSettings.mailPassword);

                // The subject combines the entered name with the current local time in yyyy-MM-dd
                // HH:mm:ss form.
                string subject = string.Format("Logi od {0} z dnia {1:yyyy-MM-dd HH:mm:ss}", bCtx.name, DateTime.Now);

                string body = string.Format("Imię i nazwisko: {0}\r\nTelefon: {1}\r\nE-mail: {2}\r\nPojazd: {3}\r\nWersja oprogramowania: {4}\r\nOpis problemu:\r\n{5}", 
                    bCtx.name, 
                    bCtx.tel, 
                    bCtx.email,
                    bCtx.car, 
                    Assembly.GetExecutingAssembly().GetName().Version.ToString(), 
                    bCtx.desc);
                // The same address is both sender and recipient, and the user's own e-mail appears
                // only in the body.
                MailMessage mailMessage = new MailMessage("log@mail.example", "log@mail.example", subject, body);
                mailMessage.BodyEncoding = Encoding.UTF8;
                mailMessage.Attachments.Add(new Attachment(zipPath));
                try
                {
                    smtpClient.Send(mailMessage);
                }
                catch (Exception ex)
                {
                    infWin.labTitle.Content = DictHelper.GetString("warning");
                    infWin.labMsg.Text = DictHelper.GetString("failed_to_send_log");
                    // The failure goes into the new log, and firstSend is cleared so the next
                    // click resends the existing zip. The finally block still disposes the message
                    // and client after this return.
                    Settings.logApp.WriteLine(string.Format("ERROR {0:yyyy-MM-dd HH:mm:ss} [SendLog]\r\n{1}", DateTime.Now, ex.Message));
                    infWin.ShowDialog();
                    firstSend = false;
                    return;
                }
                finally
                {
                    // Releases the zip that the attachment holds open, so it can be deleted later.
                    mailMessage.Dispose();
                    smtpClient.Dispose();
                }
                // Shown only after Send returned without an exception, and the window closes right
                // after this box is dismissed.
                infWin.labTitle.Content = DictHelper.GetString("information");
                infWin.labMsg.Text = DictHelper.GetString("logs_has_been_successfully_sent");
                infWin.ShowDialog();
            }

            // Reached after a successful send, or when compression failed or left no zip.
            Close();
        }
    }
}
