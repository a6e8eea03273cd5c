/*
 * Runs one session against the application server through AppServerComWrapper, using arguments as
 * host, port, user, password, provider name and text. It logs in and stops with exit code 1 when
 * the login result is 1. Otherwise it reads the server date, appends the text to the provider,
 * reads that provider back, lists provider names and returns 0. A COMException from any call is
 * printed and also gives 1.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using ComBridge;

namespace Example
{
    /// <summary>
    /// Plays the COM client's part: creates the wrapper and calls it as the legacy client does.
    /// Arguments: HOST PORT USER PASSWORD PROVIDER TEXT.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            AppServerComWrapper wrapper = new AppServerComWrapper();
            try
            {
                wrapper.Set_Appserver(args[0], args[1]);
                object dataOut;
                string error;
                // User and password go in as an object array, and the reason for a refusal comes
                // back in error. Only the result 1 ends the run here; the tests expect a lost
                // connection to give 0 with a non-empty error, which carries on.
                int login = wrapper.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
                Console.WriteLine("ProgramLogin: " + login + " " + error);
                if (login == 1)
                {
                    return 1;
                }
                Console.WriteLine("BuscarFechaServidor: " + wrapper.BuscarFechaServidor());

                int errorCount;
                int recsOut;
                object ownerData = "";
                object parameters = "";
                // The text travels as UTF-8 bytes. ownerData is passed by ref, so it may come back
                // changed for the next call.
                wrapper.AS_ApplyUpdates(args[4], Encoding.UTF8.GetBytes(args[5]), 0, out errorCount, ref ownerData);
                // The result is cast straight to byte[], so any other answer throws
                // InvalidCastException, which the catch below does not take.
                byte[] records = (byte[])wrapper.AS_GetRecords(args[4], -1, out recsOut, 0, null, ref parameters, ref ownerData);
                Console.WriteLine("AS_GetRecords: " + Encoding.UTF8.GetString(records));
                Console.WriteLine("AS_GetProviderNames: " + wrapper.AS_GetProviderNames());
                wrapper.Dispose();
                return 0;
            }
            catch (COMException ex)
            {
                Console.WriteLine("COMException: " + ex.Message);
                return 1;
            }
        }
    }
}
