using System;
using System.IO;
using Microsoft.Win32;

// Exemple : Exemple.exe <page.html> [url de la page]
// Lit une page de résultats enregistrée, écrit ses fiches (GetDataFromPJHtmlFichier) et lit l'email du formulaire de contact (GetEmailDataFromHtmlFile).
class Exemple
{
    static void Main(string[] args)
    {
        string url = args.Length > 1 ? args[1] : "http://annuaire.example/recherche?quoi=boulangerie&idContext=7&p=1";
        mshtml.HTMLDocument doc = new mshtml.HTMLDocument(File.ReadAllText(args[0]), url);
        DllPagesJaunesPro.DllPagesJaunesPro lecteur = new DllPagesJaunesPro.DllPagesJaunesPro();

        string fichier = Path.Combine(Path.GetTempPath(), "fiches.txt");
        Console.WriteLine("Fiches écrites : " + lecteur.GetDataFromPJHtmlFichier(fichier, doc));
        foreach (string ligne in File.ReadAllLines(fichier))
            Console.WriteLine(ligne);

        foreach (string nom in new[] { "CurrentPageNumber", "LastPageNumber", "NextPageAdress" })
            Console.WriteLine(nom + " = " + Registry.GetValue("HKEY_CURRENT_USER\\Software\\Pelrolix\\PAGESJAUNESPRO\\" + nom, nom, ""));

        Console.WriteLine("Email : " + lecteur.GetEmailDataFromHtmlFile(doc));
    }
}
