/*
 * Fills five rich-text help pages from RTF resources stored in the separate "VALNEBEX.resources"
 * assembly, choosing Polish or English text from the current language setting. Each page is loaded
 * through a TextRange that spans its whole document, so the loaded RTF replaces whatever content
 * the document had. The parent is dimmed while the window is open. Escape or the close button
 * closes the window, and the Closed handler restores the parent's opacity.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using VALNEBEX.Data;

namespace VALNEBEX.Forms
{
    public partial class HelpWindow : Window
    {
        Window parent;


        public HelpWindow(Window parent)
        {
            InitializeComponent();
            this.parent = parent;
            this.parent.Opacity = 0.4D;

            // Polish is the default. It is kept when no language is set or when the culture name
            // starts with "PL" in any letter case. Every other culture, such as "fr-FR", switches
            // to English.
            string localeName = "PL";
            if (Settings.currentSettings.language!=null)
            {
                if (!Settings.currentSettings.language.cultName.ToUpper().StartsWith("PL")) localeName = "EN";
            }
           

            // The pages come from the "VALNEBEX.resources" assembly, named for example
            // "VALNEBEX.resources.Help.about_EN.rtf". Only _PL and _EN names are ever requested.
            Assembly myDll = Assembly.Load("VALNEBEX.resources");

            // GetManifestResourceStream returns null when no resource has the requested name. Each
            // of the five page names must therefore exist in that assembly for both locales.
            TextRange textRange1 = new TextRange(doc1.ContentStart, doc1.ContentEnd);
            System.IO.Stream fileStream = myDll.GetManifestResourceStream(string.Format("VALNEBEX.resources.Help.about_{0}.rtf", localeName));
            textRange1.Load(fileStream, DataFormats.Rtf);

            TextRange textRange2 = new TextRange(doc2.ContentStart, doc2.ContentEnd);
            fileStream = myDll.GetManifestResourceStream(string.Format("VALNEBEX.resources.Help.howUse_{0}.rtf", localeName));
            textRange2.Load(fileStream, DataFormats.Rtf);

            TextRange textRange3 = new TextRange(doc3.ContentStart, doc3.ContentEnd);
            fileStream = myDll.GetManifestResourceStream(string.Format("VALNEBEX.resources.Help.functions_{0}.rtf", localeName));
            textRange3.Load(fileStream, DataFormats.Rtf);

            TextRange textRange4 = new TextRange(doc4.ContentStart, doc4.ContentEnd);
            fileStream = myDll.GetManifestResourceStream(string.Format("VALNEBEX.resources.Help.workHist_{0}.rtf", localeName));
            textRange4.Load(fileStream, DataFormats.Rtf);

            TextRange textRange5 = new TextRange(doc5.ContentStart, doc5.ContentEnd);
            fileStream = myDll.GetManifestResourceStream(string.Format("VALNEBEX.resources.Help.connLoc_{0}.rtf", localeName));
            textRange5.Load(fileStream, DataFormats.Rtf);

            // Escape closes the window through the same Close path as the button, so the parent's
            // opacity is still restored.
            this.KeyDown +=HelpWindow_KeyDown;
        }

        private void HelpWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key==Key.Escape)
                this.Close();
        }

        private void butClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void helpWindow_Closed(object sender, EventArgs e)
        {
            parent.Opacity = 1D;
        }
    }
}
