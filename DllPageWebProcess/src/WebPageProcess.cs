/*
 * Fetches e-mail data for a list of entry ids by loading each entry's page in a hidden WebBrowser
 * and reading the loaded DOM. GetPagesJaunesEmailData creates a fresh browser and wires
 * navig_web_DocumentCompleted to it. It then calls GetUrlEmailData once per id, and that method
 * navigates and pumps the Windows message loop until loading completes. The completion handler
 * runs during that pumping, filters URLs with IsUrlPageJaunes and stores the extracted value in
 * StrEmailValue, the shared field that GetUrlEmailData then returns. The fiche class is a separate
 * holder for one company's contact fields.
 */
using System;
using System.Windows.Forms;
using System.IO;
using mshtml;
using System.Threading;
using System.Timers;

namespace DllPageWebProcess {
    /// <summary>
    /// Plain record of a company's contact details plus the current base and table names; it only
    /// holds values and checks none of them.
    /// </summary>
    class fiche
    {

        private string _societe;
        private string _adresse;
        private string _codePostal;
        private string _ville;
        private string _pays;
        private string _telephone1;
        private string _telephone2;
        private string _mobile;
        private string _telecopie;
        private string _mail;
        private string _numsiret;
        private string _effectf;
        private string _codenaf;
        private string _siteweb;
        private string _presentation;
        /// <summary>
        /// These two fields are public and are also exposed through base_courante and
        /// table_courante, so both paths read and write the same storage.
        /// </summary>
        public string _basecourante;
        public string _table_courante;

        // constructeurs
        public fiche(string nom, string adr, string cp, string ville, string tele, string telc, string mail, string siret, string naf, string eff, string web, string annonce)
        {
            // This shorter form has no country, second phone or mobile parameter, so _pays,
            // _telephone2 and _mobile stay null; tele goes to _telephone1.
            _societe = nom;
            _adresse = adr;
            _codePostal = cp;
            _ville = ville;
            _telephone1 = tele;
            _telecopie = telc;
            _mail = mail;
            _numsiret = siret;
            _effectf = eff;
            _codenaf = naf;
            _siteweb = web;
            _presentation = annonce;
        }

        public fiche(string nom, string adr, string cp, string ville, string pays, string tele1, string tele2, string mobile,
            string telc, string mail, string siret, string naf, string eff, string web, string annonce)
        {
            _societe = nom;
            _adresse = adr;
            _codePostal = cp;
            _ville = ville;
            _pays = pays;
            _telephone1 = tele1;
            _telephone2 = tele2;
            _mobile = mobile;
            _telecopie = telc;
            _mail = mail;
            _numsiret = siret;
            _effectf = eff;
            _codenaf = naf;
            _siteweb = web;
            _presentation = annonce;
        }

        /// <summary>
        /// Leaves every field null; callers fill them through the properties.
        /// </summary>
        public fiche()
        {
        }

        // Méthodes d'accès
        public string base_courante
        {
            get
            {
                return _basecourante;
            }
            set
            {
                _basecourante = value;
            }
        }

        public string table_courante
        {
            get
            {
                return _table_courante;
            }
            set
            {
                _table_courante = value;
            }
        }

        public string societe
        {
            get
            {
                return _societe;
            }
            set
            {
                _societe = value;
            }
        }

        public string adresse
        {
            get
            {
                return _adresse;
            }
            set
            {
                _adresse = value;
            }
        }

        public string codePostal
        {
            get
            {
                return _codePostal;
            }
            set
            {
                _codePostal = value;
            }
        }

        public string ville
        {
            get
            {
                return _ville;
            }
            set
            {
                _ville = value;
            }
        }

        public string pays
        {
            get
            {
                return _pays;
            }
            set
            {
                _pays = value;
            }
        }



        public string telephone1
        {
            get
            {
                return _telephone1;
            }
            set
            {
                _telephone1 = value;
            }
        }

        public string telephone2
        {
            get
            {
                return _telephone2;
            }
            set
            {
                _telephone2 = value;
            }
        }

        public string mobile
        {
            get
            {
                return _mobile;
            }
            set
            {
                _mobile = value;
            }
        }

        public string telecopie
        {
            get
            {
                return _telecopie;
            }
            set
            {
                _telecopie = value;
            }
        }


        public string mail
        {
            get
            {
                return _mail;
            }
            set
            {
                _mail = value;
            }
        }

        /// <summary>
        /// siret, effectif and naf map onto _numsiret, _effectf and _codenaf, whose names differ
        /// from the property names.
        /// </summary>
        public string siret
        {
            get
            {
                return _numsiret;
            }
            set
            {
                _numsiret = value;
            }
        }

        public string effectif
        {
            get
            {
                return _effectf;
            }
            set
            {
                _effectf = value;
            }
        }

        public string naf
        {
            get
            {
                return _codenaf;
            }
            set
            {
                _codenaf = value;
            }
        }

        public string siteWeb
        {
            get
            {
                return _siteweb;
            }
            set
            {
                _siteweb = value;
            }
        }

        /// <summary>
        /// Annonce reads and writes _presentation, which is the annonce argument of the
        /// constructors.
        /// </summary>
        public string Annonce
        {
            get
            {
                return _presentation;
            }
            set
            {
                _presentation = value;
            }
        }

    }

    /// <summary>
    /// The browser control, DoEvents and the completion event all run on the calling thread, so
    /// these methods need a thread that can host WinForms controls.
    /// </summary>
    public class WebPageProcess
    {
        private WebBrowser NavigateBrowser;
        /// <summary>
        /// Prefixes of the page URLs whose completion events are processed. IsUrlPageJaunes stops
        /// at the first empty entry, so the trailing empty strings act as a terminator and at least
        /// one must remain.
        /// </summary>
        private System.String[] STR_CMD_FINDPAGESJAUNES = { "http://www.pagesjaunes.fr/trouverlesprofessionnels/rechercheAvance.do",
                                                              "http://www.pagesjaunes.fr/trouverlesprofessionnels/rechercheClassique.do",
                                                              "http://www.pagesjaunes.fr/trouverlesprofessionnels/changerPage.do", 
                                                              "http://www.pagesjaunes.fr/trouverlesprofessionnels/afficherQqfd",
                                                              "",
                                                              "" 
                                                           };

        
        //=====================================================================================
        //==================================== GESTION DES DIVERS HTML ========================
        //=====================================================================================
        //Indentifie l'url de retour lors de la navigation avec la classe WebBrowser
        private string StrEmailValue;
        
        /// <summary>
        /// Returns whatever the completion handler stored for this navigation. It returns "" if no
        /// matching page completed, or an exception message if navigating or waiting threw.
        /// </summary>
        public string GetUrlEmailData(string strurl)
        {
            try
            {
                // la page demandée se charge ; une fois chargée, elle ne peut plus naviguer ailleurs
                NavigateBrowser.AllowNavigation = true;
                // Clearing first keeps the previous id's result from being returned for this one.
                StrEmailValue = "";
                NavigateBrowser.Navigate(new Uri(strurl));
                // Navigate is asynchronous, so the loop polls every 500 ms while DoEvents lets
                // DocumentCompleted run on this thread; there is no timeout, so a page that never
                // reaches Complete keeps the loop waiting.
                do
                {
                    // just to give the UI chance to handle events
                    System.Windows.Forms.Application.DoEvents();
                    System.Threading.Thread.Sleep(500);
                }while(NavigateBrowser.ReadyState != System.Windows.Forms.WebBrowserReadyState.Complete);
                NavigateBrowser.AllowNavigation = false;
             } catch(Exception ex) {
                // The message replaces the result, so the caller receives text rather than an
                // exception.
                StrEmailValue = ex.Message;
             }
            return (StrEmailValue);
        }

        // Rend l'email de chaque id, à la même place que l'id dans strAdr ("" sans email, null pour un id vide)
        public String[] GetPagesJaunesEmailData(string strAdr)
        {
            string stradress ="http://www.pagesjaunes.fr/trouverlesprofessionnels/afficherQqfd.do?idBloc={0}";
            string strUrl, straid;
            String StrEmail="";
            int iRetRes = 0;
            // Ids are separated by ';', and the result has one slot per piece, including empty
            // pieces.
            String[] saAdr = strAdr.Split(';');
            String[] saContactData = new String[saAdr.Length];

            //Cree l'objet WebBrowser pour la gestion de l'url et des evenements
            // de navigation
            if (NavigateBrowser != null)
                NavigateBrowser.Dispose();
            // Each call disposes the previous control and subscribes the handler only on the new
            // one, so every batch starts with a single fresh browser.
            NavigateBrowser =new WebBrowser();
            NavigateBrowser.ScriptErrorsSuppressed = true;
            // add handler for the document completed event
            NavigateBrowser.DocumentCompleted += new
              WebBrowserDocumentCompletedEventHandler(
              this.navig_web_DocumentCompleted);
            
            NavigateBrowser.Refresh(WebBrowserRefreshOption.IfExpired);
            
            // Any exception ends the loop silently, and slots not yet reached stay null.
            try{
                // Example: "12; ;34" gives three slots. Slots 0 and 2 get the page results, while
                // slot 1 stays null because blank ids are skipped but iRetRes still advances,
                // keeping positions aligned with the input.
                foreach (String strId in saAdr)
                {
                    straid = strId;
                    if(!string.IsNullOrEmpty(straid) && !string.IsNullOrEmpty(straid.Trim()))
                    {
                        straid = straid.Trim();
                        strUrl =string.Format(stradress,straid);
                        StrEmail = GetUrlEmailData(strUrl);
                        // Any result lacking '@', such as "" or an error message without one, is
                        // stored as "".
                        if( !StrEmail.Contains("@") ) StrEmail="";
                        saContactData[iRetRes] = StrEmail;
                     }
                    iRetRes++;
                }
            } catch(Exception) {
              }
            return saContactData;
        }

        /// <summary>
        /// Runs for each completed document, which can happen more than once per navigation when a
        /// page has frames; only URLs matching a listed prefix update StrEmailValue.
        /// </summary>
        private void navig_web_DocumentCompleted(object sender,
            WebBrowserDocumentCompletedEventArgs e)
        {
            string strurl = e.Url.ToString();
            
            if(IsUrlPageJaunes(strurl) == false )return;
                
            {
                // The page's DOM is taken as an mshtml document and passed to the external
                // extractor, and its return value becomes the result GetUrlEmailData hands back.
                mshtml.HTMLDocument mydoc = NavigateBrowser.Document.DomDocument as mshtml.HTMLDocument;
                StrEmailValue = new DllPagesJaunesPro.DllPagesJaunesPro().GetEmailDataFromHtmlFile(mydoc);
                    return;
            
            }
        }

        private void CreatHtmlDataFile()
        {
            // Writes the current body's inner HTML to a fixed file name in the temp folder. The
            // StreamWriter overwrites that file on each call, and the finally block disposes the
            // writer if Write throws.
            string path = Path.GetTempPath();
            string filepath = path + "JalsarenUrlHtml.html";
            string StrHtmlPageJaune;
            StreamWriter htmlwriter = new StreamWriter(filepath);
            try
            {
                StrHtmlPageJaune = NavigateBrowser.Document.Body.InnerHtml;
                htmlwriter.Write(StrHtmlPageJaune);
                htmlwriter.Close();
                htmlwriter.Dispose();
            }finally 
            {
                if (htmlwriter != null) htmlwriter.Dispose();
            }
        }

        /// <summary>
        /// Returns true when strurl starts with any prefix that comes before the first empty entry.
        /// </summary>
        private bool IsUrlPageJaunes(string strurl)
        {
            int i=0;
            bool blRet=false;

            // The do-while tests entry i and then checks the next entry for the "" terminator, so
            // with four prefixes it tests indices 0 to 3 and stops when entry 4 is empty. A URL
            // built in GetPagesJaunesEmailData, ending in afficherQqfd.do?idBloc=..., matches
            // entry 3 because that entry has no ".do" suffix.
            do 
            {
                if(strurl.StartsWith(STR_CMD_FINDPAGESJAUNES[i]))
                    {
                        blRet=true; 
                        break;
                    }
                i++;
            }while(STR_CMD_FINDPAGESJAUNES[i].Equals("")==false);
            return(blRet);
        }
    
    }
}
