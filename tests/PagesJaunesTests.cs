/*
 * Builds synthetic results pages from small HTML helpers and runs DllPagesJaunesPro on them. Each
 * listing becomes one line of fields separated by "#$", and the pager's page numbers and next
 * address are stored in the registry. The contact form's email field is checked as well. The
 * registry values and the output format are asserted field by field. Parallel test runs are turned
 * off for the whole assembly, because these tests and the updater tests share registry keys, a
 * fixed HTTP port and the process-wide proxy.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class PagesJaunesTests
    {
        /// <summary>
        /// The page address the parser receives; the idContext=7&amp;p=1 at its end is reused when
        /// the next-page link lacks idContext.
        /// </summary>
        const string Url = "http://annuaire.example/recherche?quoi=pain&idContext=7&p=1";
        const string Martin = "Boulangerie Martin";

        static string Article(string name, string wrapHeader, string rest = "")
        {
            // With a null name there is no header link, which the parser treats as a listing
            // without a name.
            string header = name == null ? "" : "<header><h2><a>" + name + "</a></h2></header>";
            return "<article><div class=\"wrapHeader\">" + header + wrapHeader + "</div>" + rest + "</article>";
        }

        static string Address(string inner)
        {
            return "<div class=\"wrapperAddress sc\"><div class=\"Address\">" + inner + "</div></div>";
        }

        static string Navbar(bool itemEmail, string numbers, string emailTabId)
        {
            // The itemEmail link inside navbar is what makes the parser keep the id of the email
            // tab.
            string navbar = "<div class=\"navbar\"><div class=\"itemEmail\"><a href=\"#wrapperTabs-contacterParEmail\">Email</a></div></div>";
            // The email tab's id carries the contact id after the prefix contacterParEmail, so
            // "contacterParEmail0123456" yields 0123456.
            return "<div class=\"wrapperNavbar\">" + (itemEmail ? navbar : "") + "<div class=\"wrapperTabs\">"
                + "<div class=\"tabItem tabItemNumber JS_PJ js_hide\"><div class=\"tabInner\"><ul class=\"listNumber\">" + numbers + "</ul></div></div>"
                + "<div class=\"tabItem TabItemEmail JS_PJ js_hide\" id=\"" + emailTabId + "\"></div></div></div>";
        }

        static string MainContent(string inseeItems)
        {
            // The two category spans give the last field, " Boulangerie Pâtisserie"; inseeItems
            // fills the SIRET, NAF and Effectif fields.
            return "<div class=\"wrapMainContent\"><div class=\"wrapContent\"><div class=\"b2bCategory\"><span>Boulangerie</span><span>Pâtisserie</span></div>"
                + "<div class=\"b2bInseeDatas\"><ul>" + inseeItems + "</ul></div></div></div>";
        }

        static string Pager(string nextPath)
        {
            // The next page's path is Base64-encoded into the url fragment after # in data-pjlb.
            // The parser decodes it and joins it to the host of Url.
            string fragment = Convert.ToBase64String(Encoding.UTF8.GetBytes(nextPath));
            // The gauge shows page 1 as the current page and 3 as the last link, which become
            // CurrentPageNumber 1 and LastPageNumber 3.
            return "<ul class=\"blockGauge sc\"><li><span class=\"gaugeOn\"> 1 </span></li><li><a>2</a></li><li><a>3</a></li>"
                + "<li class=\"linkNext\"><a data-pjlb=\"{&quot;url&quot;:&quot;#" + fragment + "&quot;}\">Suivant</a></li></ul>";
        }

        static mshtml.HTMLDocument Page(string body)
        {
            return new mshtml.HTMLDocument("<html><body>" + body + "</body></html>", Url);
        }

        static bool Run(mshtml.HTMLDocument doc, out string[] lines)
        {
            string file = Path.GetTempFileName();
            bool ok = new DllPagesJaunesPro.DllPagesJaunesPro().GetDataFromPJHtmlFichier(file, doc);
            // Lines end with CRLF; empty entries are removed, so an empty file gives an empty
            // array.
            lines = File.ReadAllText(file).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            File.Delete(file);
            return ok;
        }

        static string[] Fields(string body)
        {
            string[] lines;
            Assert.True(Run(Page(body), out lines));
            // Asserts exactly one line and keeps empty fields. Field order: 0 name, 1 street, 2
            // postcode, 3 town, 4 country, 5 to 8 two phones, mobile and fax, 9 contact id, 10
            // SIRET, 11 NAF, 12 Effectif, 13 website, 14 categories.
            return Assert.Single(lines).Split(new[] { "#$" }, StringSplitOptions.None);
        }

        static string Registre(string name)
        {
            // Each pager value is stored in its own subkey, under a value of the same name.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Pelrolix\\PAGESJAUNESPRO\\" + name))
                return (string)key.GetValue(name);
        }

        [Fact]
        public void ResultsPageGivesOneLinePerListingAndThePagerInTheRegistry()
        {
            string article = Article(Martin,
                Address("<a>12 rue des Lilas, 75001 Paris</a>") + Navbar(true, "<li class=\"phone\"><strong>01.23.45.67.89</strong></li>", "contacterParEmail0123456"),
                MainContent("<li>SIRET : 12345678900011</li><li>NAF : 1071C</li><li>Effectif : 3 à 5</li>")
                + "<div class=\"boxLinkToWebsite\"><a class=\"externalLink\">www.martin.example</a></div>");

            string[] lines;
            Assert.True(Run(Page(article + Pager("/recherche?quoi=pain&p=2&idContext=7")), out lines));

            // Dots are removed from the phone number; the SIRET, NAF, Effectif and category fields
            // keep the space that followed the colon or started the text.
            Assert.Equal(new[] { "Boulangerie Martin#$12 rue des Lilas#$75001#$ Paris#$France#$0123456789#$#$#$#$0123456#$ 12345678900011#$ 1071C#$ 3 à 5#$www.martin.example#$ Boulangerie Pâtisserie" }, lines);
            Assert.Equal("1", Registre("CurrentPageNumber"));
            Assert.Equal("3", Registre("LastPageNumber"));
            Assert.Equal("http://annuaire.example/recherche?quoi=pain&p=2&idContext=7", Registre("NextPageAdress"));
        }

        [Fact]
        public void NextPageWithoutIdContextTakesItFromThePageUrl()
        {
            Run(Page(Pager("/recherche?quoi=pain&p=2")), out _);
            // "/recherche?quoi=pain&p=2" has no idContext, so "&idContext=7&p=1", taken from Url,
            // is appended.
            Assert.Equal("http://annuaire.example/recherche?quoi=pain&p=2&idContext=7&p=1", Registre("NextPageAdress"));
        }

        [Theory]
        [InlineData("<a>12 rue des Lilas</a>", "12 rue des Lilas#$#$")]
        [InlineData("<a>Bâtiment A, 12 rue des Lilas, 75001 Paris</a>", "Bâtiment A,  12 rue des Lilas#$75001#$Paris ")]
        [InlineData("12 rue des Lilas, 75001 Saint Denis", "12 rue des Lilas#$75001#$ Saint Denis")]
        [InlineData("Bâtiment A, 12 rue des Lilas, 75001 Paris", "Bâtiment A,  12 rue des Lilas#$75001#$Paris ")]
        public void AddressGivesStreetPostcodeAndTown(string address, string expected)
        {
            string[] fields = Fields(Article(Martin, Address(address)));
            // Compares fields 1 to 3 (street, postcode, town). A line with no comma leaves
            // postcode and town empty; a leading part before the street is kept in the street
            // field.
            Assert.Equal(expected, string.Join("#$", fields, 1, 3));
        }

        [Fact]
        public void TwoPhonesAreKeptWithOneMobileAndOneFax()
        {
            string numbers = "<li class=\"phone\"><strong>01.11.11.11.11</strong></li><li class=\"mobile\"><strong>06.66.66.66.66</strong></li>"
                + "<li class=\"phone\"><strong>02.22.22.22.22</strong></li><li class=\"phone\"><strong>03.33.33.33.33</strong></li>"
                + "<li class=\"fax\"><strong>04.44.44.44.44</strong></li><li class=\"mobile\"><strong>07.77.77.77.77</strong></li>";
            string[] fields = Fields(Article(Martin, Navbar(false, numbers, "contacterParEmail1")));
            // Of three phones, only the first two are kept; of two mobiles, only the first. The
            // expected order is phone, phone, mobile, fax.
            Assert.Equal(new[] { "0111111111", "0222222222", "0666666666", "0444444444" }, new[] { fields[5], fields[6], fields[7], fields[8] });
        }

        [Theory]
        [InlineData(true, "0123456")]
        [InlineData(false, "")]
        public void ContactIdIsKeptOnlyAfterItemEmail(bool itemEmail, string expected)
        {
            // Without the itemEmail link, field 9 stays empty even though the tab id still carries
            // 0123456.
            Assert.Equal(expected, Fields(Article(Martin, Navbar(itemEmail, "", "contacterParEmail0123456")))[9]);
        }

        [Fact]
        public void ListingThatFailsLeavesNothingToTheNext()
        {
            // This email tab id lacks the contacterParEmail prefix, so the listing produces no
            // line.
            string failing = Article(Martin, Address("<a>12 rue des Lilas, 75001 Paris</a>") + Navbar(true, "", "x"));
            string[] fields = Fields(failing + Article("Au Bon Pain", Navbar(false, "", "contacterParEmail0654321")));
            // Fields asks for a single line, so only the second listing is written; its street,
            // postcode and contact id are empty, with nothing carried over from the first.
            Assert.Equal(new[] { "Au Bon Pain", "", "", "" }, new[] { fields[0], fields[1], fields[2], fields[9] });
        }

        [Fact]
        public void RegistrationLineGoesUnderItsFirstLabelAndNeedsAColon()
        {
            string[] fields = Fields(Article(Martin, "", MainContent("<li>NAF ou SIRET : 999</li><li>Effectif 10</li>")));
            // "NAF ou SIRET : 999" is filed under SIRET, field 10, rather than NAF; "Effectif 10"
            // has no colon, so Effectif stays empty.
            Assert.Equal(new[] { " 999", "", "" }, new[] { fields[10], fields[11], fields[12] });
        }

        [Fact]
        public void ListingWithoutANameWritesNoLine()
        {
            string[] lines;
            // A listing without a name makes the call return false and writes no line.
            Assert.False(Run(Page(Article(null, Address("<a>12 rue des Lilas, 75001 Paris</a>"))), out lines));
            Assert.Empty(lines);
        }

        [Fact]
        public void NullDocumentGivesFalseAndAnEmptyFile()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "ancienne page");
            // The file is still rewritten, so the old content is replaced by an empty file.
            Assert.False(new DllPagesJaunesPro.DllPagesJaunesPro().GetDataFromPJHtmlFichier(file, null));
            Assert.Equal("", File.ReadAllText(file));
        }

        static string ContactForm(string field)
        {
            // The parser looks for the email input inside this chain: the qqfdForm form, then
            // fieldsetWrapper identite, contactInternet and wrapperField.
            return "<form id=\"qqfdForm\"><div class=\"fieldsetWrapper identite\"><div class=\"contactInternet\"><div class=\"wrapperField\">"
                + field + "</div></div></div></form>";
        }

        [Theory]
        [InlineData("<input id=\"email\" value=\"contact@martin.example\" type=\"text\">")]
        [InlineData("<input id=email value=contact@martin.example type=text>")]
        public void ContactFormGivesTheEmail(string field)
        {
            // The label before the input does not stop the email from being found, whether the
            // attributes are quoted or not.
            mshtml.HTMLDocument doc = Page(ContactForm("<label>Email</label>" + field));
            Assert.Equal("contact@martin.example", new DllPagesJaunesPro.DllPagesJaunesPro().GetEmailDataFromHtmlFile(doc));
        }

        [Fact]
        public void ContactFormWithoutAValueGivesEmpty()
        {
            mshtml.HTMLDocument doc = Page(ContactForm("<input id=\"email\" type=\"text\">"));
            // An email input with no value attribute gives an empty string.
            Assert.Equal("", new DllPagesJaunesPro.DllPagesJaunesPro().GetEmailDataFromHtmlFile(doc));
        }
    }
}
