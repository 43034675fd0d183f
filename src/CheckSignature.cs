/*
 * Walks a fixed list of DLL names in the program's base folder and stops at the first one that
 * fails, logging the reason and returning false. It returns true only after every listed file
 * exists and gives a signer certificate that passes Verify.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace VelneVo
{
    /// <summary>
    /// Checks that each native DLL the program loads from its folder carries an Authenticode
    /// signature whose certificate verifies.
    /// </summary>
    public class CheckSignature
    {
        private static readonly string[] nativeDlls = { "StoreWrapper.dll" };

        public bool CheckAllSignature()
        {
            foreach (string dll in nativeDlls)
            {
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dll);
                try
                {
                    if (!File.Exists(path))
                    {
                        Log.WriteLog(LogType.Error, dll + " is missing");
                        return false;
                    }
                    // CreateFromSignedFile throws when the file has no Authenticode signature, and
                    // the catch turns that into false. Wrapping the result in X509Certificate2
                    // gives access to Verify and Subject.
                    X509Certificate2 cert = new X509Certificate2(X509Certificate.CreateFromSignedFile(path));
                    if (!cert.Verify())
                    {
                        Log.WriteLog(LogType.Error, dll + " is signed by a certificate that does not verify: " + cert.Subject);
                        return false;
                    }
                }
                catch (Exception e)
                {
                    Log.WriteLog(LogType.Error, dll + " has no valid signature: " + e.Message);
                    return false;
                }
            }
            return true;
        }
    }
}
