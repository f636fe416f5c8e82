/*
 * Shows an update window for one product, fetches that product's update XML and the files it lists
 * into a staging folder, installs them, and records the new version in the current user's
 * registry. The call order matters. EffectuerMsJ picks the base URL, downloads the XML and reads
 * the installed version. lireXML compares versions and asks the user. AppliqueMaJ then starts a
 * worker thread that downloads each listed file. The worker marshals back to the UI thread through
 * ThreadHasFinish, which ends the product's processes, moves the staged files into produitpath,
 * writes the version and relaunches the product. Shared fields such as UrlToload, refNumvers,
 * versionValue and DOWNLOAD_OK carry state between these steps, and UI updates from the worker go
 * through Invoke-based helpers.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Threading;
using System.Net;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Linq;

namespace JaltaTo
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Signatures for the three UI helpers below, used to re-enter them on the control's own
        /// thread through Invoke.
        /// </summary>
        private delegate void Initprogressbar(double valeurMax,ProgressBar pb);
        private delegate void changeLabel(String txt, Label lab);
        private delegate void progressbar(double valeur, ProgressBar pb);

        /// <summary>
        /// Bound to ThreadHasFinish in the constructor; the download thread passes it to Invoke so
        /// the install steps run on the UI thread.
        /// </summary>
        private ThreadHasFinishDelegateHandler ThreadHasFinishedDelegate = null;
        /// <summary>
        /// Result of the last file download in lirefichierXML. It stays false when the file list is
        /// empty or an entry leaves the upload folder, and ThreadHasFinish installs only when it is
        /// true.
        /// </summary>
        private Boolean DOWNLOAD_OK = false;

        /// <summary>
        /// Maximum bytes requested per Read in DownloadFile.
        /// </summary>
        private int BLOCK_SIZE = 4096;
        /// <summary>
        /// Bytes written so far for the current download; DownloadFile resets it at the start of
        /// each call.
        /// </summary>
        private double TOTAL_SIZE = 0;
        /// <summary>
        /// ContentLength of the current response, which is -1 when the server sends no length.
        /// </summary>
        private double TOTAL_LENGTH = 0;
        private string nomproduit;
        private string uploadpath;
        private string produitpath;
        /// <summary>
        /// "COMM" selects the full-product update URL in EffectuerMsJ; any other value selects the
        /// evaluation URL.
        /// </summary>
        private String IdProduct;
        private bool bShowEcran;
        /// <summary>
        /// Base URL chosen by EffectuerMsJ. File names are appended to it, so the downloads started
        /// by AppliqueMaJ depend on EffectuerMsJ having run first.
        /// </summary>
        private String UrlToload;
        private String refDateversion;
        /// <summary>
        /// Installed version read by lectureRegistre and compared with the XML version in lireXML.
        /// </summary>
        private String refNumvers;
        private String regDateversion;
        private String regNumvers;
        private Thread th_download;
        private String serial = "";
        private String xmlupdateName = "";
        private String cheminCle;
        /// <summary>
        /// Values from the last produit node read by lireXML. After a successful install,
        /// majRegistre writes versionValue and dateversionValue back to the registry.
        /// </summary>
        private object fileNameValue;
        private object versionValue;
        private object dateversionValue;
        private bool XmlDownloadok;
        /// <summary>
        /// Set by verifierGarantie from the licence record date, and set to true by EffectuerMsJ.
        /// </summary>
        private bool boolgarantie;
        private Microsoft.Win32.RegistryKey regSerial;
        /// <summary>
        /// Pause used by CallWaitSystem: its worker sleeps this long, and the join allows twice
        /// this.
        /// </summary>
        private static TimeSpan CaptureWaitTime = new TimeSpan(0, 0, 2);

        public Form1(String name,String path,String xml,String Product,String Silence)
        {
            InitializeComponent();
            nomproduit = name;
            produitpath = path;
            xmlupdateName = xml;
            IdProduct = Product;
            
            // Silence must equal "SHOW" exactly, case included, to open the window in normal state
            // and enable the informational messages. Any other value leaves the window minimized
            // as the designer sets it.
            if(Silence.Equals("SHOW"))
                bShowEcran = true;
            else
                bShowEcran = false;
            
            // Both version values live under the same key path and differ only by value name
            // (regNumvers and regDateversion).
            regNumvers = "Software\\Pelrolix\\" + nomproduit + "\\Version";
            regDateversion = "Software\\Pelrolix\\" + nomproduit + "\\Version";
            cheminCle = "Software\\Pelrolix\\" + nomproduit + "\\Serial";
            
            // Downloads are staged in a per-product folder under the machine-wide application data
            // folder before copieFichier moves them into produitpath.
            uploadpath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                + @"\Ewaycom\" + nomproduit + "\\" + JaltaTo.Properties.Resources.uploadDossier;

            if (bShowEcran)
                this.WindowState = FormWindowState.Normal;
            
            ThreadHasFinishedDelegate = new ThreadHasFinishDelegateHandler(ThreadHasFinish);
                                  
        }

        //LOAD
        public void Form1_Load(object sender, EventArgs e)
        {           
        }
        
        //Delegate 
        private void MethodeDelegateTxt(String txt, Label lab)
        {
            // Any exception is swallowed, so a failed label update does not interrupt the caller.
            try
            {
                // When called from the download thread, the method re-enters itself through Invoke
                // so the label is only touched on its owning thread.
                if (lab.InvokeRequired)
                {
                    changeLabel d = MethodeDelegateTxt;
                    lab.Invoke(d, new object[] { txt, lab });
                }
                else
                {
                    lab.Text = txt;
                    lab.Update();
                }
            }
            catch (System.Exception)
            {
               
            }
        }

        private void MethodeDelegatePB(double valeur, ProgressBar pb)
        {
            if (pb.InvokeRequired)
            {
                progressbar d = MethodeDelegatePB;
                pb.Invoke(d, new object[] { valeur, pb });
            }
            else
            {
                // Values above Maximum are ignored. For example, when ContentLength was unknown
                // and Maximum is 0, every positive byte count is skipped. The double is truncated
                // to int.
                if (valeur <= pb.Maximum)
                {
                    pb.Value = (int)valeur;
                    pb.Update();
                }
            }
        }

        private void MethodeDelegateInitPB(double valeurMax, ProgressBar pb)
        {
            if (pb.InvokeRequired)
            {
                Initprogressbar d = MethodeDelegateInitPB;
                pb.Invoke(d, new object[] { valeurMax, pb });
            }
            else
            {
                pb.Visible = true;
                // Value is reset before Maximum changes, so the bar restarts empty. Maximum comes
                // from the caller as a double and is truncated to int.
                pb.Value = 0;
                pb.Maximum = (int)valeurMax;
            }
        }

        //ICONE NOTIFY
        private void notifyIcon1_Click(object Sender, EventArgs e)
        {
            // Clicking the tray icon toggles between minimized and normal; any other window state
            // is left as is.
            if (this.WindowState == FormWindowState.Minimized)
            {
                this.WindowState = FormWindowState.Normal;
                this.Activate();
            }
            else if (this.WindowState == FormWindowState.Normal)
            {
                this.WindowState = FormWindowState.Minimized;
            }
        }

        //Url pour la gestion de la Garantie
        public void verifierGarantie()
        {
            // The three placeholders take the licence, the table name and the field name.
            String url = "http://licence-check.example/nmst_web_request.php?licence={0}&&nomtable={1}&&nomchamp={2}";

            HttpWebRequest oHwr = null;
            HttpWebResponse oHwrs = null;
            string urlGarantie = "";

            try
            {
                // With no serial from lectureRegistre, the check is skipped and boolgarantie keeps
                // its current value.
                if (String.IsNullOrEmpty(serial))
                {
                    return;
                }

                String serialNumber = serial;

                //split du serial 

                string[] Fields = serialNumber.Split('-');

                //conca des champs licence (export SQL)

                String licence = Fields[1] + Fields[2] + Fields[3];

                // The licence is fields 1 to 3 of the dash-split serial joined together; for
                // example, "A-BB-CC-DD" gives "BBCCDD". A serial with fewer than four parts throws
                // when the fields are read, and the catch sets boolgarantie to false.
                urlGarantie = String.Format(url, licence, "AchatLogiciel", "RefCompte");

                //call Url GestionGarantie
                oHwr = (HttpWebRequest)HttpWebRequest.Create(urlGarantie);
                oHwrs = (HttpWebResponse)oHwr.GetResponse();

                if (oHwrs.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    //get xml file with rep Url GestionGarantie
                    XmlReaderSettings readerSettings = new XmlReaderSettings();
                    // DTDs in the response are skipped, and no external resources are resolved
                    // while parsing.
                    readerSettings.DtdProcessing = DtdProcessing.Ignore;
                    readerSettings.XmlResolver = null;
                    XPathDocument oDocumentGarantie = new XPathDocument(XmlReader.Create(oHwrs.GetResponseStream(), readerSettings));

                    // Creating a navigator for querying the XML document.
                    XPathNavigator xNavigator = oDocumentGarantie.CreateNavigator();

                    // Only the first item element found anywhere in the response is examined.
                    XPathExpression xExpression = xNavigator.Compile("//item");

                    XPathNodeIterator xIterator = xNavigator.Select(xExpression.Expression);

                    // Getting the first row from the result node set            
                    if (xIterator.MoveNext())
                    {

                        XPathNavigator xCurrentItem = xIterator.Current;

                        string DateInsert = xCurrentItem.GetAttribute("UserDateInserted", string.Empty);

                        //convert string en type date time

                        DateTime skyxDate =DateTime.MinValue;

                        // The warranty holds while the record date is under 365 whole days old by
                        // local date: inserted 364 days ago gives true, 365 gives false. A missing
                        // or unparseable date counts as expired.
                        if (String.IsNullOrEmpty(DateInsert) == false && DateTime.TryParse(DateInsert, out skyxDate))
                        {
                            //recupère la date du jours

                            TimeSpan ts = DateTime.Now.Date - skyxDate.Date;

                            //calcul le différentiel en Jour

                            int differentieljour = (int)ts.TotalDays;

                            if (differentieljour >= 365)
                            {
                                boolgarantie = false;
                            }
                            else
                            {
                                boolgarantie = true;
                            }
                        }
                        else
                        {
                            boolgarantie = false;
                        }
                    }
                    else
                    {
                        boolgarantie = false;
                    }
                }
                else
                {
                    boolgarantie = false;
                }

                // The response is closed and the request aborted both here and in the catch, so
                // the connection is released either way.
                oHwrs.Close();
                oHwr.Abort();
            }
            catch
            {
                boolgarantie = false;

                if (oHwrs != null)
                {
                    oHwrs.Close();
                }
                if (oHwr != null)
                {
                    oHwr.Abort();
                }
            }
        }
        
        //lecture de la base
        private bool lectureRegistre()
        {
            // Both keys are opened writable. The serial is read first and stays empty when its key
            // is absent.
            Microsoft.Win32.RegistryKey dateversionKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regDateversion, true);
            regSerial = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(cheminCle, true);
            if (regSerial != null)
                serial = Convert.ToString(regSerial.GetValue("Serial", ""));

            // Defaults written when the version values are missing or empty, so lireXML always has
            // a version to compare against.
            String dtnow = "01/01/09";
            String vnow = "1.0.0.0";

            try
            {
                // A missing key is created and seeded; an existing key with an empty value is
                // filled in place.
                if (dateversionKey == null)
                {
                    dateversionKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regDateversion);
                    dateversionKey.SetValue("regDateversion", dtnow, Microsoft.Win32.RegistryValueKind.String);
                    refDateversion = dtnow;
                    dateversionKey.Close();
                }
                else
                {
                    refDateversion = Convert.ToString(dateversionKey.GetValue("regDateversion", ""));
                    if (String.IsNullOrEmpty(refDateversion))
                    {
                        dateversionKey.SetValue("regDateversion", dtnow, Microsoft.Win32.RegistryValueKind.String);
                        refDateversion = dtnow;
                    }
                    dateversionKey.Close();
                }

                // ouverte une fois dateversionKey fermée : même chemin, et Mono partage la clé entre les deux
                Microsoft.Win32.RegistryKey Numversionkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regNumvers, true);

                if (Numversionkey == null)
                {
                    Numversionkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regNumvers);
                    Numversionkey.SetValue("regNumvers", vnow, Microsoft.Win32.RegistryValueKind.String);
                    refNumvers = vnow;
                    Numversionkey.Close();
                }
                else
                {
                    refNumvers = Convert.ToString(Numversionkey.GetValue("regNumvers", ""));
                    if (String.IsNullOrEmpty(refNumvers))
                    {
                        Numversionkey.SetValue("regNumvers", vnow, Microsoft.Win32.RegistryValueKind.String);
                        refNumvers = vnow;
                    }
                    Numversionkey.Close();
                }
            }
            catch
            {
                // Any registry error reports false, which EffectuerMsJ returns as its own result.
                return false;
            }
            return true;
        }

        //download fichier par type
        private bool File_uploader(string chemin, string ficheratelecharger)
        {
            String urlDownload;
            WebClient wc = new WebClient();

            // An empty name returns false at once. A folder that cannot be created only shows a
            // message, and the download is still attempted.
            if (String.IsNullOrEmpty(ficheratelecharger))
            {
                return false;
            }

            if (Directory.Exists(uploadpath) == false)
            {
                try
                {
                    Directory.CreateDirectory(uploadpath);
                }
                catch
                {
                    System.Windows.Forms.MessageBox.Show(Properties.Resources.msg_ErreurDirectoryAccess
                   , JaltaTo.Properties.Resources.titre_live, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            urlDownload = ficheratelecharger.Trim();
            // Names that would resolve outside uploadpath, such as "..\x.dll", are rejected before
            // anything is fetched.
            if (!EstDansDossier(uploadpath, uploadpath + "\\" + urlDownload))
            {
                wc.Dispose();
                return false;
            }
            UpdateTextInfo(Properties.Resources.msg_LoadSpecifiqueFile + " " + urlDownload);

            try
            {
                XmlDownloadok = false;
                // Unlike DownloadFile, the base URL and name are joined with "//", and the file is
                // fetched in one call with no progress updates.
                wc.DownloadFile(UrlToload + "//" + urlDownload.Trim(), uploadpath + "\\" + urlDownload.Trim());
                XmlDownloadok = true;
            }
            catch
            {
                // On failure the message appears only in SHOW mode, and then the application is
                // asked to exit.
                if (bShowEcran)
                {
                    System.Windows.Forms.MessageBox.Show(Properties.Resources.msg_ErreurxmlFile
                          , JaltaTo.Properties.Resources.titre_live, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                System.Windows.Forms.Application.Exit();
            }
            wc.Dispose();
            return true;
        }

        // Vérifie que le chemin reste dans le dossier de base
        private static bool EstDansDossier(string dossierBase, string chemin)
        {
            try
            {
                string racine = Path.GetFullPath(dossierBase).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string complet = Path.GetFullPath(chemin);
                return complet.StartsWith(racine, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                // Any error while resolving either path counts as outside.
                return false;
            }
        }

        // Procede des delegates
        private void InitProgress(double lMax)
        {
            MethodeDelegateInitPB(lMax, LoadFilesProgessBar);
        }

        private void UpdateTextInfo(String TextInfo)
        {
            MethodeDelegateTxt(TextInfo, this.LbTextInfo);
        }

        private void IncrementProgress(double val)
        {
            MethodeDelegatePB(val, LoadFilesProgessBar);
        }

        //Start  
        public void StartAppExe(String nomProcess)
        {
            try
            {
                // Launches the file through Process. Closing the Process object only releases its
                // handle and leaves the started program running.
                System.Diagnostics.Process su = new System.Diagnostics.Process();
                su.StartInfo.FileName = nomProcess;
                su.Start();
                su.Close();
            }
            catch
            {
                // A launch failure is reported together with the path and does not throw.
                System.Windows.Forms.MessageBox.Show(Properties.Resources.msg_erreurProcessstart1+nomProcess+Properties.Resources.msg_erreurProcessstart2
                  , JaltaTo.Properties.Resources.titre_live, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void CallWaitSystem()
        {
            // Blocks the calling thread for about CaptureWaitTime: the worker sleeps two seconds,
            // and Join gives up after four at most.
            Thread thread = new Thread(Work);
            thread.Start();
            thread.Join(CaptureWaitTime + CaptureWaitTime);
        }

        private static void Work()
        {
            Thread.Sleep(CaptureWaitTime);
        }

        // Kill tasks Applicationname.exe
        private void KillAppExe(String nomProcess)
        {
            // Only a lowercase ".exe" is stripped, since GetProcessesByName takes a name without
            // extension.
            String nomSansExe = nomProcess.Replace(".exe", "").ToUpper();
            System.Diagnostics.Process[] processus = System.Diagnostics.Process.GetProcessesByName(nomSansExe);

            Application.DoEvents();

            // Each match is killed and waited on, so this returns only after the found processes
            // have exited. An exception from Kill propagates to ThreadHasFinish, which catches it.
            foreach (System.Diagnostics.Process unProcessus in processus)
            {
                unProcessus.Kill();
                unProcessus.WaitForExit();
                unProcessus.Close();
                unProcessus.Dispose();
            }

        }

        // Lecture du XML de MJ
        public Boolean lireXML()
        {
            XmlDocument xmldoc = new XmlDocument();
            // With no resolver, loading the local file resolves no external entities.
            xmldoc.XmlResolver = null;
            try
            {
                // syntaxe local
                xmldoc.Load(uploadpath + "\\"  + xmlupdateName.Trim());
                XmlNodeList xmlListe = xmldoc.SelectNodes("/update_file/produit");  
                
                // When several produit nodes exist, the last one wins. Each node must hold the
                // file name, version and date as its first three child nodes, in that order.
                foreach (XmlNode unNode in xmlListe)
                {
                    fileNameValue = unNode.ChildNodes.Item(0).InnerText.Trim();
                    versionValue = unNode.ChildNodes.Item(1).InnerText.Trim();
                    dateversionValue = unNode.ChildNodes.Item(2).InnerText.Trim();
                }

                // The dot-stripped copies serve only as an emptiness check. With no produit node,
                // versionValue is still null, this line throws, and the catch returns false.
                String vMj = versionValue.ToString().Replace(".", "").Trim();
                String vRegistre = refNumvers.Replace(".", "").Trim();

                if (String.IsNullOrEmpty(vRegistre) || String.IsNullOrEmpty(vMj))
                {
                    return false;
                }
                else
                {

                    // Version compares component by component as numbers, so 1.2.10 is newer than
                    // 1.2.9. Strings Version cannot parse throw and end in the catch. A newer
                    // version returns true only if the user answers Yes, and this question is
                    // asked even outside SHOW mode.
                    if (new Version(versionValue.ToString()) > new Version(refNumvers.Trim()))
                    {
                        if (System.Windows.Forms.MessageBox.Show(Properties.Resources.msgaskupdate
                            , JaltaTo.Properties.Resources.titre_live, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }

                    }
                    else
                    {
                        // An up-to-date version is reported only in SHOW mode; either way the
                        // result is false.
                        if (bShowEcran)
                        {
                            System.Windows.Forms.MessageBox.Show(Properties.Resources.msg_NoNeedMsj
                            , JaltaTo.Properties.Resources.titre_live, MessageBoxButtons.OK, MessageBoxIcon.Information);
                            return false;
                        }
                    }
                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        //MAJ Résolution Fenêtre
        private void Form1_MaximumSizeChanged(object sender, EventArgs e)
        {
            // Hides the taskbar button when MaximumSize changes; a MinimumSize change shows it
            // again.
            ShowInTaskbar = false;
        }

        private void Form1_MinimumSizeChanged(object sender, EventArgs e)
        {
            ShowInTaskbar = true;
        }

        // Copie des Fichiers du répertoire Upload vers la racine via le nom d'appli.exe.

        private bool copieFichier()
        {
            // Moves each top-level file of uploadpath into produitpath, except the update XML,
            // which is matched by exact, case-sensitive name.
            DirectoryInfo downFiledir = new DirectoryInfo(uploadpath);
            FileInfo[] MyfilesArray = null;

            String filName = "";
            FileInfo fileDestination = null;
                     

            try
            {
                 MyfilesArray = downFiledir.GetFiles();

                foreach (FileInfo MyFile in MyfilesArray)
                {
                    filName = MyFile.Name;

                    if (String.IsNullOrEmpty(filName) == false && !filName.Equals(xmlupdateName))
                    {
                        fileDestination = new FileInfo(produitpath+"\\"+filName);

                        // An existing target is deleted first because File.Move does not
                        // overwrite.
                        if (fileDestination.Exists)
                        {
                            System.IO.File.Delete(fileDestination.FullName);
                        }
                        System.IO.File.Move(MyFile.FullName, fileDestination.FullName);
                    }
                }
                return true;
            }

            catch (Exception Exp)
            {
                // The first failure stops the loop: files already moved stay in produitpath, and
                // the rest stay in the upload folder.
                System.Windows.Forms.MessageBox.Show(Exp.Message
                   , JaltaTo.Properties.Resources.titre_live, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
        }

        // Modif Registre base
        private void majRegistre()
        {
            // Writes the version and date taken from the XML by lireXML, so it must run after
            // lireXML. Missing keys are created first.
            Microsoft.Win32.RegistryKey dateversionKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regDateversion, true);
            Microsoft.Win32.RegistryKey Numversionkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regNumvers, true);

            if (Numversionkey == null)
            {
                Numversionkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regNumvers);
            }

            if (dateversionKey == null)
            {
                dateversionKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regDateversion);
            }

            // Both values are the strings read from the XML and are stored as string values under
            // the shared key path.
            Numversionkey.SetValue("regNumvers", versionValue);
            dateversionKey.SetValue("regDateversion", dateversionValue);

            Numversionkey.Close();
            dateversionKey.Close();
           
            UpdateTextInfo(JaltaTo.Properties.Resources.msg_MsjSuccess);
            // The progress bar is touched directly, which relies on this running on the UI thread,
            // as it does from ThreadHasFinish.
            LoadFilesProgessBar.Visible = false;
        }

        private void BtAnnuler_Click(object sender, EventArgs e)
        {
            // Close leads to Form1_FormClosing, which asks for confirmation if a download is
            // running.
            Close();
        }

        private void UpdateTimer_Tick(object sender, EventArgs e)
        {

        }

        // URL for download
        public Boolean EffectuerMsJ()
        {
            // The base update URL depends on nomproduit and on whether IdProduct is "COMM" (full)
            // or not (evaluation); one product has only a full URL. An unrecognised product leaves
            // UrlToload empty, so the request below fails and false is returned.
            UrlToload = "";

            if (nomproduit.Equals("Webcontact"))
            {
                if (IdProduct.Equals("COMM"))
                {
                    UrlToload = JaltaTo.Properties.Resources.urlWebcontactFull_upate;
                }
                else
                {
                    UrlToload = JaltaTo.Properties.Resources.urlWebcontactEval_upate;
                }
            }
            else if (nomproduit.Equals("WebcontactPro"))
            {
                if (IdProduct.Equals("COMM"))
                {
                    UrlToload = JaltaTo.Properties.Resources.urlWebcontactProFull_upate;
                }
                else
                {
                    UrlToload = JaltaTo.Properties.Resources.urlWebcontactProEval_upate;
                }
            }
            else if (nomproduit.Equals("WebcontactEurope"))
            {
                if (IdProduct.Equals("COMM"))
                {
                    UrlToload = JaltaTo.Properties.Resources.urlWebcontactEuropeFull_upate;
                }
                else
                {
                    UrlToload = JaltaTo.Properties.Resources.urlWebcontactEuropeEval_upate ;
                }
            }
            else if (nomproduit.Equals("WebcontactCanada"))
            {
                if (IdProduct.Equals("COMM"))
                {
                    UrlToload = JaltaTo.Properties.Resources.urlWebcontactCanadaFull_upate;
                }
                else
                {
                    UrlToload = JaltaTo.Properties.Resources.urlWebcontactCanadaEval_upate;
                }
            }
            else if (nomproduit.Equals("WebcontactExpert"))
            {
                if (IdProduct.Equals("COMM"))
                {
                    UrlToload = JaltaTo.Properties.Resources.urlWebcontactExpertFull_upate;
                }
                else
                {
                    UrlToload = JaltaTo.Properties.Resources.urlWebcontactExpertEval_upate;
                }
            }
            else if (nomproduit.Equals("WebcontactAEF"))
            {
                UrlToload = JaltaTo.Properties.Resources.urlWebcontactaefFull_upate;
            }
            else if (nomproduit.Equals("NewsMailStudio"))
            {
                if (IdProduct.Equals("COMM"))
                {
                    UrlToload = JaltaTo.Properties.Resources.urlNewsMailStudioFull_upate;
                }
                else
                {
                    UrlToload = JaltaTo.Properties.Resources.urlNewsMailStudioEval_upate;
                }
            }

            // The XML name is appended with no separator, so each base URL must already end with
            // one. A failed download is reported as no update being available.
            if (DownloadFile(UrlToload + xmlupdateName.Trim(), uploadpath + "\\" + xmlupdateName.Trim()) == false)
            {
                if (bShowEcran)
                {
                    MessageBox.Show("Pas de mise à jour disponible"
                                              , JaltaTo.Properties.Resources.titre_live, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }

                return false;
            }

            // The registry read supplies refNumvers for lireXML; boolgarantie is then set to true.
            Boolean ok=lectureRegistre();
            boolgarantie = true;

            return ok;
        }

         // dowload file
        private Boolean DownloadFile(String sourceURL, String destinationPath)
        {
            WebRequest wRq = null;
            WebResponse wResp = null;
            Stream strResponse = null;
            Stream strLocal = null;
            BinaryWriter bw = null;

            try
            {
                // If the staging folder cannot be created, the download is abandoned with false.
                if (Directory.Exists(uploadpath) == false)
                {
                    try
                    {
                        Directory.CreateDirectory(uploadpath);
                    }
                    catch
                    {
                        if (bShowEcran)
                        {
                            MessageBox.Show(Properties.Resources.msg_ErreurDirectoryAccess, JaltaTo.Properties.Resources.titre_live, MessageBoxButtons.YesNo, MessageBoxIcon.Error);
                        }
                        return false;
                    }
                }

                int iReadSize = -1;
                // The counters are shared fields and are reset here for each file, so only one
                // download may run at a time.
                TOTAL_SIZE = 0;

                wRq = WebRequest.Create(sourceURL);

                wResp = wRq.GetResponse();

                strResponse = wResp.GetResponseStream();

                TOTAL_LENGTH = wResp.ContentLength;

                // -1 quand le serveur ne donne pas la taille : barre à 0, pas de pourcentage
                MethodeDelegateInitPB(Math.Max(TOTAL_LENGTH, 0), LoadFilesProgessBar);
                MethodeDelegateTxt("", lbl_progressValue);

                byte[] bResp = new byte[BLOCK_SIZE];

                // FileMode.Create replaces any earlier file of the same name.
                strLocal = System.IO.File.Open(destinationPath, FileMode.Create);

                bw = new BinaryWriter(strLocal);

                // Copies the body in blocks of at most 4096 bytes until Read returns 0. Example: a
                // 10000-byte file read in full blocks arrives as 4096, 4096 and 1808 bytes,
                // showing 41.0%, 81.9% and 100.0%.
                while ((iReadSize = strResponse.Read(bResp, 0, BLOCK_SIZE)) > 0)
                {
                    bw.Write(bResp, 0, iReadSize);
                    TOTAL_SIZE += iReadSize;

                    //mise a jour du pourcentage
                    double Pourcentage = (TOTAL_SIZE * 100) / TOTAL_LENGTH;

                    // The bar receives the raw byte count, measured against a Maximum set to the
                    // content length.
                    IncrementProgress(TOTAL_SIZE);
                    if (TOTAL_LENGTH > 0)
                        MethodeDelegateTxt(Pourcentage.ToString("0.0") + "%", lbl_progressValue);
                    Application.DoEvents();
                }

                bw.Flush();
                bw.Close();
                strLocal.Close();
                strResponse.Close();
                wResp.Close();

                return true;
            }
            catch
            {
                // Any failure closes whatever was opened and returns false; a partly written
                // destination file is left on disk.
                if (bw != null)
                {
                    bw.Flush();
                    bw.Close();
                }
                if (strLocal != null)
                {
                    strLocal.Close();
                }
                if (wRq != null)
                {
                    wRq.Abort();
                }
                if (strResponse != null)
                {
                    strResponse.Close();
                }
                return false;
            }
        }

        // MAJ main 
        public void AppliqueMaJ()
        {
            // Appel du Thread pour le chargement de l'xml
            th_download = new Thread(new ParameterizedThreadStart(lirefichierXML));

            // Downloads run on their own thread, and their results come back through
            // ThreadHasFinish.
            th_download.Priority = ThreadPriority.Normal;
            
            th_download.Start();
        }

        // Charge le XML
        void lirefichierXML(Object o)
        {
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.XmlResolver = null;
            
            try
            {
                UpdateTextInfo(Properties.Resources.msg_ReadXmlFile);
                
                xmldoc.Load(uploadpath + "\\"  + xmlupdateName.Trim());

                // The first child of each fichier node holds a file name relative to both
                // UrlToload and uploadpath.
                XmlNodeList xmlListe = xmldoc.SelectNodes("/update_file/fichier");

                // The bar is set to 0..100 here, but each DownloadFile call resets it to that
                // file's length.
                InitProgress(100);
                UpdateTextInfo(Properties.Resources.msg_LoadFiles);

                String urlDownload;

                foreach (XmlNode unNode in xmlListe)
                {                
                    urlDownload = unNode.ChildNodes.Item(0).InnerText.Trim();
                    if (!String.IsNullOrEmpty(urlDownload))
                    {
                        UpdateTextInfo(Properties.Resources.msg_LoadSpecifiqueFile + urlDownload);
                        // An entry that would escape uploadpath ends the whole batch as a failure.
                        if (!EstDansDossier(uploadpath, uploadpath + "\\" + urlDownload))
                        {
                            DOWNLOAD_OK = false;
                            break;
                        }
                        // Stops at the first failed download, leaving DOWNLOAD_OK false.
                        DOWNLOAD_OK = DownloadFile(UrlToload + urlDownload.Trim(), uploadpath + "\\" + urlDownload);

                        if (DOWNLOAD_OK == false)
                        {
                            break;
                        }
                    }
                    Application.DoEvents();
                }
            }
            catch
            {
            }

            // Reached after success, failure or a swallowed exception. Invoke runs ThreadHasFinish
            // on the UI thread and blocks this thread until it returns.
            this.Invoke(ThreadHasFinishedDelegate);
        }

        // Quand le thread est terminé on invoque cette methode
        private void ThreadHasFinish()
        {
            try
            {
                // On arrete le thread s'il est toujours actif
                if (th_download != null && th_download.IsAlive)
                {
                    th_download.Abort();
                    th_download = null;
                }

                // On success, the steps run in order: notify, end the product's processes, pause,
                // move the staged files, then record the new version and relaunch
                // produitpath\nomproduit.exe. The registry update and relaunch happen only when
                // every file moved.
                if (DOWNLOAD_OK == true)
                {
                    MessageBox.Show(Properties.Resources.msg_fermetureapp
                    , JaltaTo.Properties.Resources.titre_live, MessageBoxButtons.OK, MessageBoxIcon.Information);

                    KillAppExe(nomproduit);
                    CallWaitSystem();
                    
                    if (copieFichier())
                    {
                        majRegistre();

                        MessageBox.Show(Properties.Resources.msg_majtermine
                      , JaltaTo.Properties.Resources.titre_live, MessageBoxButtons.OK, MessageBoxIcon.Information);

                        String nomfichier = produitpath + "\\" + nomproduit + ".exe";
                        StartAppExe(nomfichier);
                    }
                    else
                    {
                        MessageBox.Show(Properties.Resources.msg_erreurcopie
                     , JaltaTo.Properties.Resources.titre_live, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
                else
                {
                    MessageBox.Show(Properties.Resources.msg_erreurDownloadfile
                    , JaltaTo.Properties.Resources.titre_live, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                // Both paths end by closing the form, which FormClosing turns into an application
                // exit.
                Close();
            }
            catch (Exception Exp)
            {
                MessageBox.Show(Exp.Message
                , JaltaTo.Properties.Resources.titre_live, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Close();
            }
        }

        // Fermeture
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // While the download thread runs, closing asks for confirmation: Yes aborts the thread
            // and exits, and No cancels the close.
            if (th_download != null && th_download.IsAlive)
            {
                DialogResult rep = MessageBox.Show(Properties.Resources.msg_DownloadInProgress
                , JaltaTo.Properties.Resources.titre_live, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                if (rep == DialogResult.Yes)
                {
                    th_download.Abort();
                    th_download = null;
                    Application.Exit();
                }
                else
                {
                    e.Cancel = true;
                }
            }
            else if (e.CloseReason != CloseReason.ApplicationExitCall) // fermeture venue d'Application.Exit : ne pas le rappeler
            {
                Application.Exit();
            }
        }
    }
}
