/*
 * Deactivates one serial number from the command line. With exactly one argument it builds a
 * Licence, calls DoDeactivation and prints success or failure; otherwise it prints usage.
 */
using System;
using ZalriLio.Licensing.Client;

namespace ZalriLio.Licensing.Deactivation
{
    class Program
    {
        private static Licence m_license;

        static void Main(string[] args)
        {
            // Any other argument count prints usage and exits before a Licence is created.
            if (args.Length != 1)
            {
                Console.WriteLine("\r\nCommand-line deactivation tool. Usage:\r\nDeactivation 123-123-123456-ABCD\r\n\r\nWhere the argument is the serial number you wish to deactivate");
                return;
            }

            m_license = new Licence();
            bool deactivated = m_license.DoDeactivation(args[0], m_license);

            if (!deactivated)
                Console.WriteLine("\r\nDeactivation failed. Please check your serial number and network connection");
            else
                Console.WriteLine("\r\nDeactivation succeeded. Your serial number is available for activation again");
        }
    }
}
