using System;
using System.Windows.Forms;

namespace JaltaTo
{
    // Arguments : <produit> <dossier du produit> <nom du xml> <COMM|autre> <SHOW|autre>
    public class AppliContext : ApplicationContext
    {
        private Form1 form;

        public AppliContext(String[] args)
        {
            if (args.Length >= 5)
            {
                form = new Form1(args[0], args[1], args[2], args[3], args[4]);
                MainForm = form;
                form.Show();
            }
            // Les étapes tournent dans la boucle de messages, une fois qu'elle a démarré
            Application.Idle += EffectuerEtapes;
        }

        private void EffectuerEtapes(object sender, EventArgs e)
        {
            Application.Idle -= EffectuerEtapes;

            if (form != null && form.EffectuerMsJ())
            {
                form.verifierGarantie();
                if (form.lireXML())
                {
                    // Form1 se ferme à la fin du téléchargement
                    form.AppliqueMaJ();
                    return;
                }
            }
            ExitThread();
        }
    }
}
