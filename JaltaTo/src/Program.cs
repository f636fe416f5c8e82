/*
 * Runs the updater's application context with the command-line arguments when no other instance is
 * reported running or a non-blank first argument is given, and always disposes the instance marker
 * afterwards.
 */
using System;
using System.Windows.Forms;

namespace JaltaTo
{
    class Program
    {
        [STAThread]
        static void Main(String[] args)
        {
            InstanceApp instanceApp = new InstanceApp("++++++%%%%%=123456709876-##########=&*****Pelrolix - LiveUpdate**§§§§§%%%%%=+-!!!####%%%%%°]-)_}+++");
            try
            {
                bool inst = instanceApp.Isrunning();

                // A non-blank first argument starts a run even while another instance is reported
                // running.
                if (inst == false || (args.Length > 0 && !String.IsNullOrEmpty(args[0].Trim())))
                    {
                        Application.EnableVisualStyles();
                        Application.SetCompatibleTextRenderingDefault(false);
                        Application.Run(new AppliContext(args));
                    }
            }
            finally
            {
                instanceApp.Dispose();
            }
        }
    }
}
