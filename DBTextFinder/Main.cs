/*
 * Main is the MDI parent window of the application. On construction it picks the UI language from
 * the executable's config file or the current culture, applies the translated texts, and loads the
 * connector assemblies listed in the config's modules section into lstConnectors. Menu handlers
 * install new connector DLLs by copying each one next to the executable, recording it in the
 * config and loading it; they also open the connection and connector dialogs and open FTextFinder
 * child windows. Switching language saves the choice to the config, reads it back and retranslates
 * the form and its children. New and Manage Connections do nothing but warn while lstConnectors is
 * empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DBTextFinder.Properties;
using System.Configuration;
using System.Globalization;
using DBTFCommons.Interfaces;
using DBTFCommons.Data;

namespace DBTextFinder
{
    public partial class Main : Form
    {
        /// <summary>
        /// Two-letter code of the active UI language, always "en" or "es" once SelectLanguage has
        /// run.
        /// </summary>
        private string strLanguage = "en";
        /// <summary>
        /// One instance per assembly that InstallConnector loaded successfully; passed to
        /// DlgSetupConnection.
        /// </summary>
        List<IDBTFConnection> lstConnectors = new List<IDBTFConnection>();

        public Main()
        {
            InitializeComponent();
            // SelectLanguage sets the Checked state of menu items, so it needs InitializeComponent
            // first. It must also run before Translate so UIResources returns strings in the
            // chosen culture.
            SelectLanguage();
            Translate();
            LoadConnectors();
        }

        /// <summary>
        /// Rereads every caption from UIResources under UIResources.Culture, so call it after
        /// SelectLanguage.
        /// </summary>
        private void Translate()
        {
            Text = UIResources.TTL_MAIN;
            MnuFile.Text = UIResources.MNU_FILE;
            MnuOptions.Text = UIResources.MNU_OPTIONS;
            OpLanguage.Text = UIResources.OP_LANGUAGE;
            OpEnglish.Text = UIResources.OP_ENGLISH;
            OpSpanish.Text = UIResources.OP_SPANISH;
            OpNew.Text = UIResources.OP_NEW;
            OpExit.Text = UIResources.OP_EXIT;
            MnuWindow.Text = UIResources.MNU_WINDOW;
            OpConnections.Text = UIResources.OP_CONNECTIONS;
            OpInstallConn.Text = UIResources.OP_INSTALLCONN;
            OpManConnectors.Text = UIResources.OP_MANCONNECTORS;
            opHelp.Text = UIResources.OP_HELP;
        }

        private void TranslateChilds()
        {
            // Only FTextFinder children are retranslated; other child forms keep their texts.
            foreach (Form ch in MdiChildren)
            {
                FTextFinder f = ch as FTextFinder;
                if (f != null)
                    f.Translate();
            }
        }

        private void SelectLanguage()
        {
            // Read from the file that ModifyLanguage saves: Mono's RefreshSection does nothing, so
            // ConfigurationManager.AppSettings would keep the value read at start.
            KeyValueConfigurationElement setting = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings[Resources.SET_LANGUAGE];
            string lang = setting == null ? null : setting.Value;

            // A missing or unsupported stored value falls back to the thread's current culture.
            if (lang == null || (lang != "en" && lang != "es"))
            {
                lang = "en";
                string sysLang = System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
                if (sysLang != null)
                {
                    // Spanish, Aragonese, Catalan, Basque and Galician select "es"; any other
                    // culture, for example "fr", stays "en".
                    switch (sysLang)
                    {
                        case "es":
                        case "an":
                        case "ca":
                        case "eu":
                        case "gl":
                            lang = "es";
                            break;
                    }
                }
            }

            strLanguage = lang;
            // Setting both makes resource lookups and culture-sensitive formatting on the UI
            // thread follow the chosen language.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(lang);
            UIResources.Culture = Thread.CurrentThread.CurrentCulture;

            OpSpanish.Checked = lang == "es";
            OpEnglish.Checked = lang == "en";
        }

        /// <summary>
        /// Only writes the language key into appSettings, adding it the first time; callers must
        /// follow with SelectLanguage and Translate to change the UI.
        /// </summary>
        private void ModifyLanguage(string lang)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            if (config != null)
            {
                try
                {
                    AppSettingsSection appSection = config.AppSettings;
                    if (appSection.Settings[Resources.SET_LANGUAGE] == null)
                    {
                        appSection.Settings.Add(Resources.SET_LANGUAGE, lang);
                    }
                    else
                    {
                        appSection.Settings[Resources.SET_LANGUAGE].Value = lang;
                    }
                    config.Save(ConfigurationSaveMode.Modified);
                    // If the save throws, the language stays as it was.
                    ConfigurationManager.RefreshSection("appSettings");
                }
                catch (Exception ex)
                {
                    MessageBox.Show(UIResources.MSG_NOCONFIGURATION + ":\n" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Loads asm from the executable's folder and builds the first exported type that
        /// implements IDBTFConnection through its parameterless constructor. It adds the instance
        /// to lstConnectors and returns its description. Load errors, a missing constructor or an
        /// assembly with no such type end in an exception for the caller.
        /// </summary>
        private string InstallConnector(string asm)
        {
            Assembly libConn = Assembly.LoadFile(Path.GetDirectoryName(Application.ExecutablePath) + "\\" + asm);
            foreach (Type t in libConn.GetExportedTypes())
            {
                // The interface is matched by name only.
                if (t.GetInterface("IDBTFConnection") != null)
                {
                    IDBTFConnection conn = (IDBTFConnection)t.GetConstructor(Type.EmptyTypes).Invoke(null);
                    ConnectionOptions options = conn.GetConnectionOptions();

                    lstConnectors.Add(conn);
                    return options.Description;
                }
            }
            throw new Exception(UIResources.ERR_INVALIDCONN);
        }

        /// <summary>
        /// Loads each module marked Active. A failing module is reported and the loop moves on to
        /// the next one, so one bad DLL does not stop the others.
        /// </summary>
        private void LoadConnectors()
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            DBTFConnectors cons = (DBTFConnectors)config.GetSection(Resources.SEC_MODULES);
            // A config without the section has no modules yet; Install connector adds it.
            if (cons == null)
                return;
            foreach (ConnectorModule m in cons.Modules)
            {
                try
                {
                    if (m.Asm.Active)
                    {
                        InstallConnector(m.Asm.Name);
                    }
                }
                catch (Exception ex)
                {
                    // Description[0] is the entry OpInstallConn_Click writes with Lang "en" for
                    // new modules.
                    MessageBox.Show(m.Description[0].Name + "\n" + UIResources.ERR_FAILLOAD + "\n" + ex.Message);
                }
            }
        }

        private void OpInstallConn_Click(object sender, EventArgs e)
        {
            OFDlg.Filter = UIResources.FIL_DLLS;
            if (OFDlg.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // The folders are compared ignoring case. A DLL chosen from the executable's
                    // folder is not copied onto itself; any other is copied there, overwriting a
                    // file of the same name, because InstallConnector loads only from that folder.
                    if ( string.Compare(Path.GetDirectoryName(Application.ExecutablePath), Path.GetDirectoryName(OFDlg.FileName), true)!=0)
                    {
                        File.Copy(OFDlg.FileName, Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), Path.GetFileName(OFDlg.FileName)), true);
                    }

                    Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                    DBTFConnectors cons = (DBTFConnectors)config.GetSection(Resources.SEC_MODULES);
                    bool bNew = true;
                    bool bLoad = true;
                    string fileAsm = Path.GetFileName(OFDlg.FileName);
                    if (cons == null)
                    {
                        cons = new DBTFConnectors();
                        config.Sections.Add(Resources.SEC_MODULES, cons);
                    }
                    if (cons.Modules == null)
                        cons.Modules = new ModuleCollection();
                    // Existing entries are matched by file name, ignoring case. An entry already
                    // Active gives bLoad false, so the assembly is not loaded twice; an inactive
                    // one is switched on and loaded.
                    foreach (ConnectorModule m in cons.Modules)
                    {
                        if (string.Compare(m.Asm.Name, fileAsm, true) == 0)
                        {
                            bLoad = !m.Asm.Active;
                            m.Asm.Active = true;
                            bNew = false;
                            break;
                        }
                    }
                    if (bNew)
                    {
                        ConnectorModule m = new ConnectorModule();
                        m.Asm = new ModuleAssembly() { Name = fileAsm, Active = true };
                        // InstallConnector runs before the entry is added, so if it throws,
                        // nothing is added and the config is not saved, though the copied DLL
                        // stays in the folder.
                        CMAssemblyName name = new CMAssemblyName() { Lang = "en", Name = InstallConnector(fileAsm) };
                        m.Description.Add(name);

                        cons.Modules.Add(m);
                    }
                    else
                    {
                        if (bLoad)
                        {
                            InstallConnector(fileAsm);
                        }
                    }

                    // RefreshSection after the save lets later ConfigurationManager reads of this
                    // section see the new entry.
                    config.Save(ConfigurationSaveMode.Modified);
                    ConfigurationManager.RefreshSection(Resources.SEC_MODULES);

                    MessageBox.Show(UIResources.MSG_CONNINSTALLED);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        private void OpExit_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }

        private void OpConnections_Click(object sender, EventArgs e)
        {
            // Setting up connections needs at least one loaded connector to offer.
            if (lstConnectors.Count == 0)
            {
                MessageBox.Show(UIResources.ERR_NOCONNECTORS);
                return;
            }

            DlgSetupConnection dlgconn = new DlgSetupConnection();
            dlgconn.SetConnectors(lstConnectors);
            dlgconn.ShowDialog(this);
        }

        /// <summary>
        /// The order is save, reread, retranslate the main form, then the children. SelectLanguage
        /// reads the saved file, so if the save fails the old language is read back and the UI does
        /// not change.
        /// </summary>
        private void OpEnglish_Click(object sender, EventArgs e)
        {
            ModifyLanguage("en");
            SelectLanguage();
            Translate();
            TranslateChilds();
        }

        private void OpSpanish_Click(object sender, EventArgs e)
        {
            ModifyLanguage("es");
            SelectLanguage();
            Translate();
            TranslateChilds();
        }

        private void OpNew_Click(object sender, EventArgs e)
        {
            // A finder window is not opened until at least one connector is loaded.
            if (lstConnectors.Count == 0)
            {
                MessageBox.Show(UIResources.ERR_NOCONNECTORS);
                return;
            }
            FTextFinder ftf = new FTextFinder();
            ftf.MdiParent = this;
            ftf.Show();
        }

        private void OpManConnectors_Click(object sender, EventArgs e)
        {
            FConnectorManager fconmgm = new FConnectorManager();
            fconmgm.ShowDialog(this);
        }

        private void opHelp_Click(object sender, EventArgs e)
        {
            try
            {
                Process p = new Process();
                // The URL is passed as the file name, so the shell opens it with the default
                // handler; any failure is shown as a message.
                p.StartInfo.FileName = UIResources.URL_HELP;
                p.Start();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
