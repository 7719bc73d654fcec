using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TestdocViewer.Contracts;

namespace TestdocViewer.Resources
{
    /// <summary>
    /// Reads the labels of the language files shipped in the Languages folder beside the exe; the
    /// first file by name is the starting language, and SwitchLanguage moves to the next one.
    /// </summary>
    public class LanguageReader : ILanguageReader, IDisposable
    {
        #region Construction

        public LanguageReader()
        {
            LanguageFiles = Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Languages"), "*.xml")
                .OrderBy(f => f, StringComparer.Ordinal).ToArray();
            Load(0);
        }

        #endregion

        #region Properties

        public event EventHandler LanguageChanged;

        private string[] LanguageFiles { get; set; }
        private int LanguageIndex { get; set; }
        private XElement Language { get; set; }
        private Dictionary<string, string> Labels { get; set; }

        #endregion

        #region ILanguageReader Members

        public LanguageLabel ReadLabels(string id)
        {
            return new LanguageLabel(Labels[id]);
        }

        #endregion

        /// <summary>
        /// The side of the window that the toolbar sits on: "LEFT" or "RIGHT".
        /// </summary>
        public string SelectAnchor()
        {
            return (string)Language.Attribute("anchor");
        }

        public void SwitchLanguage()
        {
            Load((LanguageIndex + 1) % LanguageFiles.Length);

            var handler = LanguageChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void Load(int index)
        {
            LanguageIndex = index;
            Language = XElement.Load(LanguageFiles[index]);
            Labels = Language.Elements("Label").ToDictionary(l => (string)l.Attribute("id"), l => l.Value);
        }

        #region IDisposable Members

        public void Dispose()
        {
            LanguageChanged = null;
        }

        #endregion
    }
}
