/*
 * Checks that CheckAllSignature returns false both when the engine DLL is absent and when an
 * unsigned PE file stands in for it. The copy is deleted in finally, so the folder is left without
 * it.
 */
using System;
using System.IO;
using Xunit;

namespace VelneVo.Tests
{
    public class CheckSignatureTests
    {
        [Fact]
        public void RefusesAMissingOrUnsignedEngine()
        {
            string engine = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StoreWrapper.dll");
            File.Delete(engine);
            Assert.False(new CheckSignature().CheckAllSignature());

            // The program itself is a real, unsigned PE file.
            File.Copy(typeof(CheckSignature).Assembly.Location, engine);
            try
            {
                Assert.False(new CheckSignature().CheckAllSignature());
            }
            finally
            {
                File.Delete(engine);
            }
        }
    }
}
