/*
 * Exercises the licensing client from the console. It prepares the licence at install, reads it
 * back and prints its state. For a single "activate" or "deactivate" argument, it then runs the
 * matching wizard and prints the state again.
 */
using System;
using ZalriLio.Licensing.Client;

namespace LicensingExample
{
    /// <summary>
    /// Plays the product that the licensing client is built into: it initialises its licence at
    /// install, reads it at start, and shows the activation or deactivation wizard on request.
    /// </summary>
    class Program
    {
        /// <summary>
        /// These values feed both InitializeAtInstall and GetLicence, but the two take the product
        /// name and code in opposite orders.
        /// </summary>
        const string ProductName = "Example Product";
        const int ProductCode = 42;
        const int MajorVersion = 1;
        const int MinorVersion = 0;
        const string ClassId = "{6A0C2D1E-3B4F-4E5A-9C8D-7F6E5D4C3B2A}";
        const string Location = "ExampleBlob";

        [STAThread]
        static void Main(string[] args)
        {
            Licence.InitializeAtInstall(ProductName, ProductCode, MajorVersion, MinorVersion, ClassId, Location);
            Licence licence = Licence.GetLicence(ProductCode, ProductName, MajorVersion, MinorVersion, Location);
            PrintState(licence);

            // Exactly one argument picks a wizard. With no argument only the state prints, and two
            // arguments or an unknown word print the usage line.
            if (args.Length == 1 && args[0] == "activate")
            {
                licence.DisplayUI(null);
                PrintState(licence);
            }
            else if (args.Length == 1 && args[0] == "deactivate")
            {
                Licence.DisplayDeactivateUIStatic(null);
                // The static call is not tied to licence, so the state is read back through a
                // fresh GetLicence.
                PrintState(Licence.GetLicence(ProductCode, ProductName, MajorVersion, MinorVersion, Location));
            }
            else if (args.Length != 0)
            {
                Console.WriteLine("Usage: LicensingExample [activate|deactivate]");
            }
        }

        static void PrintState(Licence licence)
        {
            // A null serial number formats as an empty field.
            Console.WriteLine("Activated: {0}, trial: {1}, days left: {2}, serial number: {3}",
                licence.Activated, licence.TrialStatus, licence.DaysLeftInTrial, licence.SerialNumber);
        }
    }
}
