/*
 * Turns a business-directory results page, already loaded into an mshtml document, into a text
 * file with one "#$"-separated line per listing, and records the pager state in the current user's
 * registry. GetDataFromPJHtmlFichier walks every article element down a fixed chain of class names
 * and tag names, fills a 15-slot string array, writes a line whenever a name was found, then
 * clears the array for the next article. A second pass over UL elements finds the pager, stores
 * the current and last page numbers, and stores a next-page URL built by
 * GetPagesJaunesProParameters from a base64 fragment. GetEmailDataFromHtmlFile is independent and
 * reads one value from a contact form. The private helpers look only at direct children, and
 * IsNumericValue picks the postcode out of address words.
 */
using System;
using System.Linq;
using System.Text;
using System.Diagnostics;

using System.IO;
using Microsoft.Win32;
using mshtml;

namespace DllPagesJaunesPro
{
    /// <summary>
    /// Holds no fields, so calls share no state in memory; the only effects that outlast a call are
    /// the output file, which each call deletes and rewrites, and the three registry values.
    /// </summary>
    public class DllPagesJaunesPro
    {

        /// <summary>
        /// This function parses the listings of the loaded html document,
        /// writes the target information to the file located by the path strAdrFile
        /// and stores the paging information in the registry
        /// </summary>
        /// <param name="strAdrFile">output file</param>
        /// <param name="Resultdoc">loaded html document</param>
        /// <returns>true when at least one listing was written</returns>
        public bool GetDataFromPJHtmlFichier(string strAdrFile, mshtml.HTMLDocument Resultdoc)
        {


            // Becomes true only when at least one listing line has been written, so a page with no
            // named articles returns false even though the output file was still created and left
            // empty.
            bool bOk = false;
            // Per-article flag set by the navbar's itemEmail element and read by the email tab.
            // Because of this, ListingFields[9] is filled only when the itemEmail element was reached
            // earlier in document order within the same article; it is cleared after every
            // article.
            bool blmail = false;

            // Column slots for one listing: 0 name, 1 street address, 2 postcode, 3 town, 5 phone,
            // 6 second phone, 7 mobile, 8 fax, 9 contact id taken from the email tab id, 10 SIRET,
            // 11 NAF, 12 Effectif, 13 website, 14 category. Slot 4 is never assigned, because the
            // output line writes the fixed text France in that column.
            string[] ListingFields = new string[] { "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };

            ///
            ///fields used for saving info 
            System.IO.FileInfo myfileinfo = new FileInfo(strAdrFile);
            // Removing any existing file first means each call writes a fresh file and never
            // appends to an earlier page's results.
            if (myfileinfo.Exists)
                myfileinfo.Delete();
            System.IO.FileStream fileStream = new System.IO.FileStream(strAdrFile, System.IO.FileMode.OpenOrCreate);

            // StreamWriter with no encoding argument writes UTF-8 without a byte-order mark; every
            // line it writes ends in CRLF.
            System.IO.StreamWriter fileWriter = new System.IO.StreamWriter(fileStream);

            // Each pager value gets its own subkey under HKEY_CURRENT_USER, and the value inside
            // each subkey carries the same name as the last path segment.
            string LocalPageNumber = "Software\\Pelrolix\\PAGESJAUNESPRO\\CurrentPageNumber";
            string LocalLastPageNumber = "Software\\Pelrolix\\PAGESJAUNESPRO\\LastPageNumber";
            string LocalNextPageAdress = "Software\\Pelrolix\\PAGESJAUNESPRO\\NextPageAdress";


            // For a null document the output file stays empty, the registry is left untouched, and
            // the method returns false.
            if (Resultdoc != null)
            {
                // Each listing on the page is one article element; every article produces at most
                // one output line.
                mshtml.IHTMLElementCollection elts = Resultdoc.getElementsByTagName("article");

                foreach (mshtml.IHTMLElement articleelt in elts)
                {

                    // Any exception thrown while reading an article is swallowed here; the slots
                    // and blmail are cleared in the finally, so nothing gathered before the throw
                    // reaches the next article.
                    try
                    {
                        if (articleelt != null)
                        {

                            // Only the article's direct children are visited; the wrapHeader,
                            // wrapMainContent and boxLinkToWebsite blocks must be immediate
                            // children of the article to be read.
                            mshtml.IHTMLElementCollection arrivechild = (mshtml.IHTMLElementCollection)articleelt.children;
                            foreach (mshtml.IHTMLElement strelt in arrivechild)
                            {
                                if (strelt != null)
                                {
                                    // Class names are compared to the whole className string,
                                    // case-insensitively, so an element that has an extra class or
                                    // the same classes in another order is not matched.
                                    if (!string.IsNullOrEmpty(strelt.className) && strelt.className.Equals("wrapHeader", StringComparison.CurrentCultureIgnoreCase))
                                    {

                                        mshtml.IHTMLElementCollection strbigcontentchild = strelt.children as mshtml.IHTMLElementCollection;
                                        if (strbigcontentchild != null && strbigcontentchild.length > 0)
                                        {
                                            foreach (mshtml.IHTMLElement strheadercontentchild in strbigcontentchild)
                                            {
                                                // Within wrapHeader, three kinds of child are
                                                // handled: the header element (name), the
                                                // "wrapperAddress sc" block (address) and the
                                                // wrapperNavbar block (phones and contact id).
                                                if (!string.IsNullOrEmpty(strheadercontentchild.tagName) && strheadercontentchild.tagName.Equals("header", StringComparison.CurrentCultureIgnoreCase))
                                                {
                                                    // The name is the text of the first A inside the
                                                    // first H2 of the header; if either element is
                                                    // missing, slot 0 stays empty and the whole listing
                                                    // is not written.
                                                    mshtml.IHTMLElement NameH2Elt = getchildByTagname(strheadercontentchild, "H2");
                                                    if (NameH2Elt != null)
                                                    {
                                                        mshtml.IHTMLElement RestrictnameElt = getchildByTagname(NameH2Elt, "A");
                                                        if (RestrictnameElt != null)
                                                        {
                                                            // This slot decides whether the listing is written
                                                            // at all; see the check after the loop.
                                                            ListingFields[0] = RestrictnameElt.innerText;
                                                        }
                                                    }
                                                }
                                                else
                                                    if (!string.IsNullOrEmpty(strheadercontentchild.className) && strheadercontentchild.className.Equals("wrapperAddress sc", StringComparison.CurrentCultureIgnoreCase))
                                                    {
                                                        // The address block's direct children are scanned
                                                        // for the one whose class is exactly Address.
                                                        mshtml.IHTMLElementCollection strfirstheaderchild = strheadercontentchild.children as mshtml.IHTMLElementCollection;

                                                        if (strfirstheaderchild != null)
                                                        {
                                                            foreach (mshtml.IHTMLElement adrchildelt in strfirstheaderchild)
                                                            {
                                                                if (!string.IsNullOrEmpty(adrchildelt.className) && adrchildelt.className.Equals("Address", StringComparison.CurrentCultureIgnoreCase))
                                                                {
                                                                    mshtml.IHTMLElementCollection addresschild = adrchildelt.children as mshtml.IHTMLElementCollection;
                                                                    // When the Address element has no child element,
                                                                    // its own text is parsed; otherwise the
                                                                    // text of each of its A children is parsed in the
                                                                    // else branch below, using the same splitting rules.
                                                                    if (addresschild == null || addresschild.length == 0)
                                                                    {
                                                                        string strAddressValue = adrchildelt.innerText;
                                                                        if (!string.IsNullOrEmpty(strAddressValue))
                                                                        {
                                                                            // Splitting on commas separates street from postcode
                                                                            // and town; RemoveEmptyEntries drops empty pieces,
                                                                            // but pieces keep their leading spaces, for example
                                                                            // "12 rue X, 75001 Paris" gives "12 rue X" and "
                                                                            // 75001 Paris".
                                                                            string[] strValues = strAddressValue.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                                                                            if (strValues != null && strValues.Length == 1)
                                                                            {
                                                                                // With a single piece the whole text is taken as the
                                                                                // street address, and postcode and town stay empty.
                                                                                ListingFields[1] = strValues[0];
                                                                            }
                                                                            else
                                                                            {

                                                                                // Two pieces: the first is the street; the second is
                                                                                // split on spaces, its first word is taken as
                                                                                // postcode and the rest become the town. For " 75001
                                                                                // Paris" this yields postcode "75001" and town "
                                                                                // Paris".
                                                                                if (strValues != null && strValues.Length > 1 && strValues.Length <= 2)
                                                                                {
                                                                                    ListingFields[1] = strValues[0];

                                                                                    strAddressValue = strValues[1];

                                                                                    strValues = strAddressValue.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                                                                                    if (strValues != null && strValues.Length > 1)
                                                                                    {
                                                                                        // The first word is taken as the postcode without
                                                                                        // checking that it is numeric; if the second piece
                                                                                        // has only one word, neither postcode nor town is
                                                                                        // set.
                                                                                        ListingFields[2] = strValues[0];
                                                                                        //CPVille

                                                                                        for (int cpindex = 1; cpindex < strValues.Length; cpindex++)
                                                                                        {
                                                                                            // Each town word is added with a leading space, so
                                                                                            // the town value always starts with a space, for
                                                                                            // example " Saint Denis" from the words Saint and
                                                                                            // Denis.
                                                                                            ListingFields[3] += " " + strValues[cpindex];
                                                                                        }
                                                                                    }

                                                                                }
                                                                                else
                                                                                    if (strValues != null && strValues.Length > 2)
                                                                                    {

                                                                                        // Three or more pieces: the first two, rejoined with
                                                                                        // ", ", form the street and only the third is
                                                                                        // scanned for postcode and town; pieces after the
                                                                                        // third are dropped. For "Bat A, 12 rue X, 75001
                                                                                        // Paris" the street starts as "Bat A,  12 rue X",
                                                                                        // with a doubled space kept from the split.
                                                                                        bool bCPSaved = false;
                                                                                        ListingFields[1] = strValues[0] + ", " + strValues[1];
                                                                                        strAddressValue = strValues[2];
                                                                                        strValues = strAddressValue.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                                                                                        if (strValues != null && strValues.Length > 1)
                                                                                        {
                                                                                            for (int cpindex = 0; cpindex < strValues.Length; cpindex++)
                                                                                            {

                                                                                                // The first five-digit all-numeric word becomes the
                                                                                                // postcode; words before it are appended to the
                                                                                                // street, and words after it go to the town. In "
                                                                                                // 75001 Paris", 75001 becomes the postcode and the
                                                                                                // town becomes "Paris " with a trailing space.
                                                                                                if (IsNumericValue(strValues[cpindex]) && strValues[cpindex].Length == 5 && bCPSaved == false)
                                                                                                {
                                                                                                    ListingFields[2] = strValues[cpindex];
                                                                                                    bCPSaved = true;
                                                                                                }
                                                                                                else
                                                                                                    if (bCPSaved == true)
                                                                                                        ListingFields[3] += strValues[cpindex] + " ";//ville
                                                                                                    else//Address
                                                                                                        ListingFields[1] += strValues[cpindex] + " ";
                                                                                            }
                                                                                        }
                                                                                    }

                                                                            }
                                                                        }

                                                                    }
                                                                    else
                                                                    {
                                                                        // Holds the text of the current A child; each A with
                                                                        // non-empty text is parsed in full, so a later A
                                                                        // overwrites street and postcode while the town
                                                                        // keeps being appended.
                                                                        string strValue = "";
                                                                        foreach (mshtml.IHTMLElement Itemaddresschild in addresschild)
                                                                        {
                                                                            // Only direct A children of the Address element are
                                                                            // read; text outside these links is ignored on this
                                                                            // path.
                                                                            if (!string.IsNullOrEmpty(Itemaddresschild.tagName) && Itemaddresschild.tagName.Equals("A", StringComparison.CurrentCultureIgnoreCase))
                                                                            {
                                                                                strValue = Itemaddresschild.innerText;

                                                                                if (!string.IsNullOrEmpty(strValue))
                                                                                {
                                                                                    // The same comma split as the plain-text path; "
                                                                                    // 75001 Paris" style pieces keep their leading
                                                                                    // space.
                                                                                    string[] strValues = strValue.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                                                                                    if (strValues != null && strValues.Length == 1)
                                                                                    {
                                                                                        ListingFields[1] = strValues[0];//address
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        // Two pieces: street from the first, then postcode
                                                                                        // and town from the words of the second, as in the
                                                                                        // text branch above.
                                                                                        if (strValues != null && strValues.Length > 1 && strValues.Length <= 2)
                                                                                        {
                                                                                            ListingFields[1] = strValues[0];
                                                                                            strValue = strValues[1];
                                                                                            strValues = strValue.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                                                                                            if (strValues != null && strValues.Length > 1)
                                                                                            {
                                                                                                // The first word of the second piece becomes the
                                                                                                // postcode without a numeric check, and the
                                                                                                // remaining words are added to the town with leading
                                                                                                // spaces.
                                                                                                ListingFields[2] = strValues[0];

                                                                                                for (int cpindex = 1; cpindex < strValues.Length; cpindex++)
                                                                                                {
                                                                                                    ListingFields[3] += " " + strValues[cpindex];
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                        else
                                                                                            if (strValues != null && strValues.Length > 2)
                                                                                            {

                                                                                                // Three or more pieces: the street is the first two
                                                                                                // pieces rejoined, and only the third piece is
                                                                                                // searched for the five-digit postcode.
                                                                                                bool bCPSaved = false;
                                                                                                ListingFields[1] = strValues[0] + ", " + strValues[1];
                                                                                                strValue = strValues[2];
                                                                                                strValues = strValue.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                                                                                                if (strValues != null && strValues.Length > 1)
                                                                                                {
                                                                                                    for (int cpindex = 0; cpindex < strValues.Length; cpindex++)
                                                                                                    {

                                                                                                        // Words before the first five-digit number extend
                                                                                                        // the street, and words after it extend the town,
                                                                                                        // each followed by a space.
                                                                                                        if (IsNumericValue(strValues[cpindex]) && strValues[cpindex].Length == 5 && bCPSaved == false)
                                                                                                        {
                                                                                                            ListingFields[2] = strValues[cpindex];
                                                                                                            bCPSaved = true;
                                                                                                        }
                                                                                                        else
                                                                                                            if (bCPSaved == true)
                                                                                                                ListingFields[3] += strValues[cpindex] + " ";
                                                                                                            else
                                                                                                                ListingFields[1] += strValues[cpindex] + " ";
                                                                                                    }
                                                                                                }

                                                                                            }
                                                                                    }

                                                                                }
                                                                            }
                                                                        }

                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else if (!string.IsNullOrEmpty(strheadercontentchild.className) && strheadercontentchild.className.Equals("wrapperNavbar", StringComparison.CurrentCultureIgnoreCase))
                                                    {
                                                        // The navbar block holds the tabs with phone numbers
                                                        // and the email tab, plus the navbar that sets the
                                                        // blmail flag.
                                                        mshtml.IHTMLElementCollection navbarcontent = strheadercontentchild.children as mshtml.IHTMLElementCollection;
                                                        if (navbarcontent != null)
                                                        {
                                                            foreach (mshtml.IHTMLElement navbarItemcontent in navbarcontent)
                                                            {

                                                                // wraptabs
                                                                // tabitem tabnumber
                                                                //tabinner
                                                                //listumber
                                                                //phone
                                                                //fax
                                                                // mobile
                                                                //tabitem tabemail
                                                                //itemnail
                                                                if (!string.IsNullOrEmpty(navbarItemcontent.className) && navbarItemcontent.className.Equals("wrapperTabs", StringComparison.CurrentCultureIgnoreCase))
                                                                {
                                                                    // Children of wrapperTabs are tab items told apart
                                                                    // only by their exact full class strings.
                                                                    mshtml.IHTMLElementCollection tabsnavbarchild = navbarItemcontent.children as mshtml.IHTMLElementCollection;
                                                                    if (tabsnavbarchild != null && tabsnavbarchild.length > 0)
                                                                    {
                                                                        foreach (mshtml.IHTMLElement tabeltitem in tabsnavbarchild)
                                                                        {
                                                                            // The phone tab must carry exactly these four
                                                                            // classes in this order; inside it the path is
                                                                            // tabInner, then listNumber, then one element for
                                                                            // each number.
                                                                            if (!string.IsNullOrEmpty(tabeltitem.className) && tabeltitem.className.Equals("tabItem tabItemNumber JS_PJ js_hide", StringComparison.CurrentCultureIgnoreCase))
                                                                            {
                                                                                mshtml.IHTMLElementCollection tabsNumber = tabeltitem.children as mshtml.IHTMLElementCollection;
                                                                                if (tabsNumber != null && tabsNumber.length > 0)
                                                                                {
                                                                                    foreach (mshtml.IHTMLElement tabInner in tabsNumber)
                                                                                    {
                                                                                        if (!string.IsNullOrEmpty(tabInner.className) && tabInner.className.Equals("tabInner", StringComparison.CurrentCultureIgnoreCase))
                                                                                        {
                                                                                            mshtml.IHTMLElementCollection phoneRelated = tabInner.children as mshtml.IHTMLElementCollection;
                                                                                            if (phoneRelated != null && phoneRelated.length > 0)
                                                                                            {
                                                                                                foreach (mshtml.IHTMLElement phoneITemrelated in phoneRelated)
                                                                                                {
                                                                                                    if (!string.IsNullOrEmpty(phoneITemrelated.className) && phoneITemrelated.className.Equals("listNumber", StringComparison.CurrentCultureIgnoreCase))
                                                                                                    {
                                                                                                        // Each child of listNumber is sorted by its class:
                                                                                                        // phone, mobile or fax.
                                                                                                        mshtml.IHTMLElementCollection Listofnums = phoneITemrelated.children as mshtml.IHTMLElementCollection;
                                                                                                        if (Listofnums != null && Listofnums.length > 0)
                                                                                                        {
                                                                                                            foreach (mshtml.IHTMLElement numberelt in Listofnums)
                                                                                                            {
                                                                                                                if (!string.IsNullOrEmpty(numberelt.className) && numberelt.className.Equals("phone", StringComparison.CurrentCultureIgnoreCase))
                                                                                                                {
                                                                                                                    // The number itself is the text of the first STRONG
                                                                                                                    // child of the number element.
                                                                                                                    mshtml.IHTMLElement strongchildtag = getchildByTagname(numberelt, "STRONG");
                                                                                                                    if (strongchildtag != null)
                                                                                                                    {
                                                                                                                        string numstrval = strongchildtag.innerText;
                                                                                                                        if (!string.IsNullOrEmpty(numstrval))
                                                                                                                        {
                                                                                                                            // The first phone fills slot 5 and the second fills
                                                                                                                            // slot 6; a third is dropped. Dots are removed and
                                                                                                                            // the literal text "&nbsp;" is replaced, so
                                                                                                                            // "01.23.45.67.89" is stored as "0123456789".
                                                                                                                            if (string.IsNullOrEmpty(ListingFields[5].Trim()))
                                                                                                                                ListingFields[5] = numstrval.Trim().Replace("&nbsp;", " ").Replace(".", "");
                                                                                                                            else
                                                                                                                                if (string.IsNullOrEmpty(ListingFields[6].Trim()))
                                                                                                                                    ListingFields[6] = numstrval.Trim().Replace("&nbsp;", " ").Replace(".", "");

                                                                                                                        }
                                                                                                                    }


                                                                                                                }
                                                                                                                else
                                                                                                                    if (!string.IsNullOrEmpty(numberelt.className) && numberelt.className.Equals("mobile", StringComparison.CurrentCultureIgnoreCase))
                                                                                                                    {
                                                                                                                        // Only the first mobile number is kept, with the
                                                                                                                        // same trimming and dot removal as the phones.
                                                                                                                        mshtml.IHTMLElement ChildPortableTag = getchildByTagname(numberelt, "STRONG");
                                                                                                                        if (ChildPortableTag != null)
                                                                                                                        {
                                                                                                                            string numstrval = ChildPortableTag.innerText;
                                                                                                                            if (!string.IsNullOrEmpty(numstrval))
                                                                                                                            {
                                                                                                                                if (string.IsNullOrEmpty(ListingFields[7].Trim()))
                                                                                                                                    ListingFields[7] = numstrval.Trim().Replace("&nbsp;", " ").Replace(".", "");

                                                                                                                            }

                                                                                                                        }
                                                                                                                    }
                                                                                                                    else
                                                                                                                        if (!string.IsNullOrEmpty(numberelt.className) && numberelt.className.Equals("fax", StringComparison.CurrentCultureIgnoreCase))
                                                                                                                        {
                                                                                                                            // Only the first fax number is kept, cleaned the
                                                                                                                            // same way.
                                                                                                                            mshtml.IHTMLElement ChildFax = getchildByTagname(numberelt, "STRONG");
                                                                                                                            if (ChildFax != null)
                                                                                                                            {
                                                                                                                                string numstrval = ChildFax.innerText;
                                                                                                                                if (!string.IsNullOrEmpty(numstrval))
                                                                                                                                {
                                                                                                                                    if (string.IsNullOrEmpty(ListingFields[8].Trim()))
                                                                                                                                        ListingFields[8] = numstrval.Trim().Replace("&nbsp;", " ").Replace(".", "");

                                                                                                                                }
                                                                                                                            }

                                                                                                                        }
                                                                                                            }
                                                                                                        }
                                                                                                    }
                                                                                                }

                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                            else
                                                                                if (!string.IsNullOrEmpty(tabeltitem.className) && tabeltitem.className.Equals("tabItem TabItemEmail JS_PJ js_hide", StringComparison.CurrentCultureIgnoreCase))
                                                                                {
                                                                                    // The contact id is whatever follows this prefix in
                                                                                    // the tab element's id. An id shorter than the
                                                                                    // prefix makes Substring throw, and the per-article
                                                                                    // catch then drops the rest of this listing.
                                                                                    string strIdPrefix = "contacterParEmail";
                                                                                    string strContactId = tabeltitem.id.Substring(strIdPrefix.Length);

                                                                                    // Slot 9 is written only when an itemEmail element
                                                                                    // has already been seen in this article; otherwise
                                                                                    // the id computed above is discarded.
                                                                                    if (blmail)
                                                                                        ListingFields[9] = strContactId;

                                                                                }
                                                                        }
                                                                    }
                                                                }
                                                                else
                                                                    if (!string.IsNullOrEmpty(navbarItemcontent.className) && navbarItemcontent.className.Equals("navbar", StringComparison.CurrentCultureIgnoreCase))
                                                                    {
                                                                        // The navbar sibling is checked only for its
                                                                        // itemEmail child, which marks the article as having
                                                                        // an email contact.
                                                                        mshtml.IHTMLElementCollection navbarchildren = navbarItemcontent.children as mshtml.IHTMLElementCollection;
                                                                        if (navbarchildren != null && navbarchildren.length > 0)
                                                                        {
                                                                            foreach (mshtml.IHTMLElement navbaritem in navbarchildren)
                                                                            {
                                                                                if (!string.IsNullOrEmpty(navbaritem.className) && navbaritem.className.Equals("itemEmail", StringComparison.CurrentCultureIgnoreCase))
                                                                                {
                                                                                    //retreive email

                                                                                    string strTabsPattern = "wrapperTabs";
                                                                                    // IndexOf returns -1 when wrapperTabs is absent, and
                                                                                    // Substring then throws; the same happens when fewer
                                                                                    // than 19 characters follow the match. Either way
                                                                                    // the per-article catch skips the rest of the
                                                                                    // listing.
                                                                                    int posptern = navbaritem.innerHTML.IndexOf(strTabsPattern, StringComparison.CurrentCultureIgnoreCase);
                                                                                    navbaritem.innerHTML.Substring(posptern, strTabsPattern.Length + 19);
                                                                                    // Set only after the Substring above succeeds, so
                                                                                    // this flag means an itemEmail whose inner HTML
                                                                                    // contains the pattern.
                                                                                    blmail = true;
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                            }
                                                        }

                                                    }
                                            }
                                        }
                                    }
                                    else

                                        if (!string.IsNullOrEmpty(strelt.className) && strelt.className.Equals("wrapMainContent", StringComparison.CurrentCultureIgnoreCase))//wrapcontent
                                        {
                                            // The main-content block holds the category list and
                                            // the company registration data, both one level below
                                            // a wrapContent child.
                                            mshtml.IHTMLElementCollection mainContentchild = strelt.children as mshtml.IHTMLElementCollection;
                                            if (mainContentchild != null && mainContentchild.length > 0)
                                            {
                                                foreach (mshtml.IHTMLElement bigcontent in mainContentchild)
                                                {
                                                    if (!string.IsNullOrEmpty(bigcontent.className) && bigcontent.className.Equals("wrapContent", StringComparison.CurrentCultureIgnoreCase))
                                                    {
                                                        mshtml.IHTMLElementCollection titbigcontent = bigcontent.children as mshtml.IHTMLElementCollection;
                                                        if (titbigcontent != null && titbigcontent.length > 0)
                                                        {
                                                            foreach (mshtml.IHTMLElement titelt in titbigcontent)
                                                            {
                                                                // Category text is the concatenation of every
                                                                // child's text, each preceded by a space, so
                                                                // children "Plumber" and "Heating" give " Plumber
                                                                // Heating".
                                                                if (!string.IsNullOrEmpty(titelt.className) && titelt.className.Equals("b2bCategory", StringComparison.CurrentCultureIgnoreCase))
                                                                {
                                                                    mshtml.IHTMLElementCollection rubriquechild = titelt.children as mshtml.IHTMLElementCollection;
                                                                    if (rubriquechild != null && rubriquechild.length > 0)
                                                                    {
                                                                        foreach (mshtml.IHTMLElement rubitem in rubriquechild)
                                                                        {
                                                                            if (rubitem != null)
                                                                                ListingFields[14] = ListingFields[14] + " " + rubitem.innerText;
                                                                        }
                                                                    }

                                                                }
                                                                else if (!string.IsNullOrEmpty(titelt.className) && titelt.className.Equals("b2bInseeDatas", StringComparison.CurrentCultureIgnoreCase))
                                                                {
                                                                    // Registration data sits in UL lists; each LI is
                                                                    // expected to read like "label : value".
                                                                    mshtml.IHTMLElementCollection infcarteb2b = titelt.children as mshtml.IHTMLElementCollection;
                                                                    if (infcarteb2b != null)
                                                                    {
                                                                        foreach (mshtml.IHTMLElement ulparent in infcarteb2b)
                                                                        {
                                                                            if (!string.IsNullOrEmpty(ulparent.tagName) && ulparent.tagName.Equals("UL", StringComparison.CurrentCultureIgnoreCase))
                                                                            {
                                                                                mshtml.IHTMLElementCollection Listchild = ulparent.children as mshtml.IHTMLElementCollection;
                                                                                if (Listchild != null && Listchild.length > 0)
                                                                                {
                                                                                    foreach (mshtml.IHTMLElement listelt in Listchild)
                                                                                    {
                                                                                        if (listelt != null)
                                                                                        {
                                                                                            string strvalr = listelt.innerText;
                                                                                            if (!string.IsNullOrEmpty(strvalr))
                                                                                            {
                                                                                                // The colon position is found in the trimmed text,
                                                                                                // and the value is cut from that same trimmed text,
                                                                                                // so the index and the string always agree.
                                                                                                int Colonpos = strvalr.Trim().Replace("&nbsp;", " ").IndexOf(":");
                                                                                                if (Colonpos != -1)
                                                                                                {
                                                                                                    // Labels are matched case-sensitively and tested in
                                                                                                    // the order SIRET, NAF, Effectif; a line that
                                                                                                    // contains several labels is stored only under the
                                                                                                    // first one. Lines without a colon are skipped.
                                                                                                    if (strvalr.Contains("SIRET"))
                                                                                                    {
                                                                                                        // The value keeps any space that follows the colon,
                                                                                                        // so "SIRET : 123" is stored as " 123".
                                                                                                        ListingFields[10] = strvalr.Trim().Replace("&nbsp;", " ").Substring(Colonpos + 1);//siret


                                                                                                    }
                                                                                                    else
                                                                                                        if (strvalr.Contains("NAF"))
                                                                                                        {
                                                                                                            ListingFields[11] = strvalr.Trim().Replace("&nbsp;", " ").Substring(Colonpos + 1);//naf

                                                                                                        }
                                                                                                        else
                                                                                                            if (strvalr.Contains("Effectif"))
                                                                                                            {
                                                                                                                ListingFields[12] = strvalr.Trim().Replace("&nbsp;", " ").Substring(Colonpos + 1);//EFFECTIF

                                                                                                            }
                                                                                                }
                                                                                            }
                                                                                        }

                                                                                    }
                                                                                }
                                                                            }


                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else
                                            if (!string.IsNullOrEmpty(strelt.className) && strelt.className.Equals("boxLinkToWebsite", StringComparison.CurrentCultureIgnoreCase))
                                            {
                                                // redirected site web
                                                mshtml.IHTMLElement eltlink = getchildByClassname(strelt, "externalLink");
                                                // The website is the text of a direct child with
                                                // class externalLink, not its href, so it holds
                                                // whatever the link displays.
                                                if (eltlink != null)
                                                    ListingFields[13] = eltlink.innerText;
                                            }
                                }
                            }


                            // Articles without a name produce no line even if they carry an
                            // address or phone numbers.
                            if (ListingFields[0] != "")
                            {

                                // One line with fifteen "#$"-separated fields in slot order, with
                                // France fixed in the fifth column; an empty field shows as two
                                // separators in a row, for example "Name#$#$...".
                                fileWriter.Write(ListingFields[0] + "#$" + ListingFields[1] + "#$" + ListingFields[2] + "#$"
                                    + ListingFields[3] + "#$France#$" + ListingFields[5] + "#$" + ListingFields[6] + "#$" + ListingFields[7] + "#$"
                                    + ListingFields[8] + "#$" + ListingFields[9] + "#$" + ListingFields[10] + "#$" + ListingFields[11] + "#$"
                                    + ListingFields[12] + "#$" + ListingFields[13] + "#$" + ListingFields[14] + "\r\n"
                                    );
                                bOk = true;



                            }




                        }
                    }
                    catch (Exception e)
                    {

                    }
                    finally
                    {
                        // Clearing every used slot is needed because the address, town and
                        // category slots are built with +=, and phone slots are filled only
                        // when empty; without the reset one article's values would leak into
                        // the next.
                        ListingFields[0] = "";
                        ListingFields[1] = "";
                        ListingFields[2] = "";
                        ListingFields[3] = "";

                        ListingFields[5] = "";
                        ListingFields[6] = "";
                        ListingFields[7] = "";
                        ListingFields[8] = "";
                        ListingFields[9] = "";
                        ListingFields[10] = "";
                        ListingFields[11] = "";
                        ListingFields[12] = "";
                        ListingFields[13] = "";
                        ListingFields[14] = "";//rubrique

                        // The email flag is cleared for the same reason, so an itemEmail in
                        // one article cannot let the next article record a contact id.
                        blmail = false;//sentinella
                    }
                }


                // récuperer la valeur du numéro de page actuel ET le nombre de page max 

                // The second pass runs once for the page, after all articles, and reads the pager
                // from the first UL whose class is exactly "blockGauge sc".
                elts = Resultdoc.getElementsByTagName("UL");

                if (elts != null && elts.length > 0)
                {
                    foreach (mshtml.IHTMLElement ulelt in elts)
                    {
                        if (ulelt != null)
                        {

                            // Each LI in the pager is either the next-page link or a gauge item
                            // holding the current page or another page number.
                            if (!string.IsNullOrEmpty(ulelt.className) && ulelt.className.Equals("blockGauge sc", StringComparison.CurrentCultureIgnoreCase))
                            {
                                // class nametrouver=blockGauge sc
                                mshtml.IHTMLElementCollection gaugeitems = ulelt.children as mshtml.IHTMLElementCollection;
                                if (gaugeitems != null && gaugeitems.length > 0)
                                {
                                    foreach (mshtml.IHTMLElement litem in gaugeitems)
                                    {
                                        // The next-page item must be an LI whose class is exactly
                                        // linkNext.
                                        if (!string.IsNullOrEmpty(litem.tagName) && litem.tagName.Equals("LI", StringComparison.CurrentCultureIgnoreCase) && !string.IsNullOrEmpty(litem.className) && litem.className.Equals("linkNext", StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            mshtml.IHTMLElementCollection litenfants = litem.children as mshtml.IHTMLElementCollection;


                                            // Stays empty when the link or its attribute is
                                            // missing, and the empty value is still written to the
                                            // registry, which clears any address left from an
                                            // earlier page.
                                            string strNextParameters = "";
                                            if (litenfants != null && litenfants.length > 0)
                                            {
                                                foreach (mshtml.IHTMLElement childlieltem in litenfants)
                                                {
                                                    if (childlieltem != null && !string.IsNullOrEmpty(childlieltem.tagName) && childlieltem.tagName.Equals("A", StringComparison.CurrentCultureIgnoreCase))
                                                    {

                                                        // The next-page data sits in a data-pjlb attribute
                                                        // on the A child; Convert.ToString turns a null
                                                        // attribute into an empty string, so a missing
                                                        // attribute simply skips parsing.
                                                        string intermedurl = Convert.ToString(childlieltem.getAttribute("data-pjlb", 0));
                                                        if (!string.IsNullOrEmpty(intermedurl))
                                                        {


                                                            // The attribute holds JSON-like text of the form
                                                            // {"url":"#FRAGMENT"}; the fragment between the
                                                            // opening pattern and the first closing quote-brace
                                                            // is what gets decoded.
                                                            int posnextptern = intermedurl.IndexOf("{\"url\":\"#", StringComparison.CurrentCultureIgnoreCase);
                                                            if (posnextptern != -1)
                                                            {
                                                                int ptenfin = intermedurl.IndexOf("\"}");
                                                                if (ptenfin != -1)
                                                                {
                                                                    // Start is just after the nine-character opening
                                                                    // pattern and the length runs up to the closing
                                                                    // quote-brace; for {"url":"#QUJD"} the fragment
                                                                    // taken is QUJD.
                                                                    intermedurl = intermedurl.Substring(posnextptern + "{\"url\":\"#".Length, ptenfin - (posnextptern + "{\"url\":\"#".Length));
                                                                    strNextParameters = GetPagesJaunesProParameters(Resultdoc.domain, intermedurl, Encoding.GetEncoding("utf-8"));

                                                                    // When the decoded address carries no idContext, the
                                                                    // tail of the current URL from idContext onward is
                                                                    // appended, for example "&idContext=7&p=2". If
                                                                    // decoding failed and returned an empty string, the
                                                                    // stored value is just that appended tail.
                                                                    if (!strNextParameters.Contains("idContext="))
                                                                    {
                                                                        string strIdcontext = Resultdoc.url;
                                                                        posnextptern = strIdcontext.IndexOf("idContext", StringComparison.CurrentCultureIgnoreCase);
                                                                        if (posnextptern != -1)
                                                                        {
                                                                            strNextParameters = strNextParameters + "&" + strIdcontext.Substring(posnextptern);
                                                                        }
                                                                    }

                                                                }



                                                            }
                                                        }
                                                    }
                                                }

                                            }
                                            // ecrire ici l adress next page 
                                            RegistryKey regkeyP = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(LocalNextPageAdress);
                                            // CreateSubKey opens the subkey or creates it, so the
                                            // value is set even on the first run.
                                            if (regkeyP != null)
                                            {
                                                regkeyP.SetValue("NextPageAdress", strNextParameters, RegistryValueKind.String);
                                                regkeyP.Close();
                                            }



                                        }
                                        else
                                        {
                                            // Gauge items: a SPAN with class gaugeOn gives the
                                            // current page, and any A gives a page number stored
                                            // as the last page.
                                            if (!string.IsNullOrEmpty(litem.tagName) && litem.tagName.Equals("LI", StringComparison.CurrentCultureIgnoreCase))
                                            {
                                                mshtml.IHTMLElementCollection litenfants = litem.children as mshtml.IHTMLElementCollection;
                                                if (litenfants != null && litenfants.length > 0)
                                                {
                                                    foreach (mshtml.IHTMLElement childlieltem in litenfants)
                                                    {
                                                        // The current page is the trimmed text of the
                                                        // highlighted SPAN inside an LI of the pager.
                                                        if (!string.IsNullOrEmpty(childlieltem.tagName) && childlieltem.tagName.Equals("SPAN", StringComparison.CurrentCultureIgnoreCase) && !string.IsNullOrEmpty(childlieltem.className) && childlieltem.className.Equals("gaugeOn", StringComparison.CurrentCultureIgnoreCase))
                                                        {

                                                            RegistryKey regkeyP = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(LocalPageNumber);
                                                            if (regkeyP != null)
                                                            {
                                                                // Stored as text, not as a number, so any reader has
                                                                // to parse it.
                                                                regkeyP.SetValue("CurrentPageNumber", childlieltem.innerText.Trim(), RegistryValueKind.String);
                                                                regkeyP.Close();
                                                            }


                                                        }
                                                        else
                                                            if (!string.IsNullOrEmpty(childlieltem.tagName) && childlieltem.tagName.Equals("A", StringComparison.CurrentCultureIgnoreCase))
                                                            {
                                                                // lastpagenumber
                                                                RegistryKey regkeyP = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(LocalLastPageNumber);
                                                                // Every A in the gauge overwrites this value in
                                                                // document order, so the number stored is that of
                                                                // the last page link in the pager, not necessarily
                                                                // the highest page.
                                                                if (regkeyP != null)
                                                                {
                                                                    regkeyP.SetValue("LastPageNumber", childlieltem.innerText.Trim(), RegistryValueKind.String);
                                                                    regkeyP.Close();
                                                                }

                                                            }

                                                    }
                                                }


                                            }
                                        }
                                    }
                                }
                                // Only the first matching pager is read; any later UL with the
                                // same class is ignored.
                                break;

                            }
                        }
                    }

                }

            }
            // The writer is closed before the stream it wraps, which flushes buffered lines into
            // the file before returning.
            fileWriter.Close();
            fileStream.Close();


            // True means at least one listing line was written; the registry values may have been
            // updated either way.
            return bOk;

        }


        /// <summary>
        /// parse the email adresse from the contact form of the loaded page
        /// </summary>
        /// <param name="Resultdoc">loaded html document</param>
        ///<returns>email string value</returns>
        public string GetEmailDataFromHtmlFile(mshtml.HTMLDocument Resultdoc)
        {

            // Returned unchanged when the document, the form or any element on the path is
            // missing.
            string strEmailvalue = "";

            mshtml.IHTMLElementCollection formchildren = null;

            // Set once a value= token has been read; it is used to break out of each enclosing
            // loop in turn.
            bool bemailsearchdone = false;


            if (Resultdoc != null)
            {
                // The search starts from the element with this exact id and descends through its
                // fieldsetWrapper, contactInternet and wrapperField children.
                mshtml.IHTMLElement elt = Resultdoc.getElementById("qqfdForm");
                if (elt != null)
                {
                    formchildren = (mshtml.IHTMLElementCollection)elt.children;

                    if (formchildren != null)
                    {



                        foreach (mshtml.IHTMLElement formchild in formchildren)
                        {
                            try
                            {
                                // Unlike the other tests, this one matches any class that begins
                                // with fieldsetWrapper, after trimming, so extra classes after it
                                // are allowed.
                                if (formchild != null && !string.IsNullOrEmpty(formchild.className) && formchild.className.Trim().StartsWith("fieldsetWrapper", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    mshtml.IHTMLElementCollection fieldsetchildren = (mshtml.IHTMLElementCollection)formchild.children;
                                    if (fieldsetchildren != null)
                                    {
                                        foreach (mshtml.IHTMLElement fieldsetchild in fieldsetchildren)
                                        {

                                            // Within a matching fieldset, only direct children
                                            // whose trimmed class is exactly contactInternet are
                                            // searched.
                                            if (fieldsetchild != null && !string.IsNullOrEmpty(fieldsetchild.className) && fieldsetchild.className.Trim().Equals("contactInternet", StringComparison.CurrentCultureIgnoreCase))
                                            {
                                                mshtml.IHTMLElementCollection targetchildren = (mshtml.IHTMLElementCollection)fieldsetchild.children;


                                                if (targetchildren != null && targetchildren.length > 0)
                                                {

                                                    foreach (mshtml.IHTMLElement targetelement in targetchildren)
                                                    {
                                                        // Each wrapperField child is scanned for an element
                                                        // whose markup has both an id and a value attribute.
                                                        if (targetelement != null && !string.IsNullOrEmpty(targetelement.className) && targetelement.className.Trim().Equals("wrapperField", StringComparison.CurrentCultureIgnoreCase))
                                                        {
                                                            mshtml.IHTMLElementCollection wrapperchildren = (mshtml.IHTMLElementCollection)targetelement.children;
                                                            if (wrapperchildren != null && wrapperchildren.length > 0)
                                                            {
                                                                foreach (mshtml.IHTMLElement fieldelt in wrapperchildren)
                                                                {


                                                                    if (fieldelt != null)
                                                                    {
                                                                        // The test is on raw outerHTML text, so any element
                                                                        // whose markup contains both substrings qualifies,
                                                                        // not only input fields.
                                                                        if (!string.IsNullOrEmpty(fieldelt.outerHTML) && fieldelt.outerHTML.Contains("value=") && fieldelt.outerHTML.Contains("id="))
                                                                        {
                                                                            // Splitting the markup on spaces isolates attribute
                                                                            // tokens; a value that itself contains a space is
                                                                            // cut at the first space.
                                                                            string[] strValues = fieldelt.outerHTML.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                                                            foreach (string strval in strValues)
                                                                            {
                                                                                if (strval.StartsWith("value="))
                                                                                {
                                                                                    int posquotes = strval.IndexOf('"');
                                                                                    if (posquotes < 0) // unquoted value, as MSHTML serializes it
                                                                                        posquotes = "value=".Length;

                                                                                    strEmailvalue = strval.Substring(posquotes);
                                                                                    strEmailvalue = strEmailvalue.Replace('"', ' ');// replace all " with " "
                                                                                    strEmailvalue = strEmailvalue.Trim();

                                                                                    // This break leaves only the token loop; later
                                                                                    // children of the same wrapperField are still
                                                                                    // examined, so the last matching element in that
                                                                                    // wrapper sets the returned value.
                                                                                    bemailsearchdone = true;
                                                                                    break;
                                                                                }

                                                                            }

                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        // Stops the search after the first wrapperField that
                                                        // produced a value.
                                                        if (bemailsearchdone)
                                                            break;
                                                    }
                                                }

                                            }
                                            if (bemailsearchdone)// stop us
                                                break;


                                        }
                                    }


                                }
                            }
                            catch
                            {

                            }
                            // Stops the search over the form's children as soon as a value was
                            // found, so later fieldsets are never read.
                            if (bemailsearchdone)
                                break;

                        }
                    }
                }
            }




            return strEmailvalue;

        }



        /// <summary>
        /// Returns the first direct child whose tag name matches, case-insensitively, or null when
        /// there is none. A null parent makes the children access throw, and the catch turns that
        /// into a null result as well.
        /// </summary>
        private mshtml.IHTMLElement getchildByTagname(mshtml.IHTMLElement eltParent, string tagvalue)
        {
            mshtml.IHTMLElement elt = null;

            try
            {
                mshtml.IHTMLElementCollection eltsArrival = (mshtml.IHTMLElementCollection)eltParent.children;

                if (eltsArrival != null && eltsArrival.length > 0)
                {
                    foreach (mshtml.IHTMLElement eltitem in eltsArrival)
                    {

                        // mshtml reports tag names in upper case; the case-insensitive compare
                        // makes lower-case arguments such as "h2" match too.
                        if (!string.IsNullOrEmpty(eltitem.tagName) && eltitem.tagName.Equals(tagvalue, StringComparison.CurrentCultureIgnoreCase))
                        {
                            elt = eltitem;
                            break;
                        }
                    }

                }
            }
            catch (Exception e)
            {

            }
            return elt;
        }



        /// <summary>
        /// Returns the first direct child whose whole className equals the given string,
        /// case-insensitively, or null when none matches or the parent is null. An element with
        /// several classes matches only when the full string is passed.
        /// </summary>
        private mshtml.IHTMLElement getchildByClassname(mshtml.IHTMLElement eltParent, string classnamevalue)
        {
            mshtml.IHTMLElement elt = null;

            try
            {
                mshtml.IHTMLElementCollection eltsArrival = eltParent.children as mshtml.IHTMLElementCollection;

                if (eltsArrival != null && eltsArrival.length > 0)
                {
                    foreach (mshtml.IHTMLElement eltitem in eltsArrival)
                    {

                        if (!string.IsNullOrEmpty(eltitem.className) && eltitem.className.Equals(classnamevalue, StringComparison.CurrentCultureIgnoreCase))
                        {
                            elt = eltitem;
                            break;
                        }
                    }

                }
            }
            catch (Exception e)
            {

            }
            return elt;
        }



        private string GetPagesJaunesProParameters(string domaineName, string LocalStrUrl, System.Text.Encoding ByteEncoding)
        {
            // To decode the submitted data
            string strUrl = "";
            byte[] bytes = null;



            try
            {

                // Throws FormatException on input that is not valid base64, including a length
                // that is not a multiple of four; the catch then leaves the result empty.
                bytes = Convert.FromBase64String(LocalStrUrl);
                System.Text.Decoder decoder;
                // The only caller passes UTF-8, so the UTF-7 fallback runs only if a null encoding
                // is passed.
                if (ByteEncoding == null)
                {
                    Debugger.Break();
                    decoder = System.Text.Encoding.UTF7.GetDecoder();
                }
                else
                {
                    decoder = ByteEncoding.GetDecoder();
                }



                // The decoder is asked for the exact char count first, so the buffer below is
                // sized to fit the decoded text.
                int charCount = decoder.GetCharCount(bytes, 0, bytes.Length);

                char[] decodedChars = new char[charCount];

                decoder.GetChars(bytes, 0, bytes.Length, decodedChars, 0);

                strUrl = "http://" + domaineName + new string(decodedChars);



            }
            catch (Exception e)
            {

            }

            return strUrl;
        }

        /// <summary>
        /// True only for a non-empty string made entirely of ASCII digits; used with a length test
        /// of five to spot postcodes among address words.
        /// </summary>
        private bool IsNumericValue(string Strvalue)
        {
            bool bvalcheck = true;

            // Null or empty input is treated as not numeric.
            if (string.IsNullOrEmpty(Strvalue)) return false;
            else
            {
                char[] TargetChar = Strvalue.ToCharArray();
                for (int index = 0; index < Strvalue.Length; index++)
                {
                    // Only the characters 0 to 9 pass, so "75001" is numeric while "7500A", "-5"
                    // and "2.5" are not.
                    if (!(TargetChar[index] >= '0' && TargetChar[index] <= '9'))
                    { bvalcheck = false; break; }
                }

                return bvalcheck;
            }
        }

    }
}
