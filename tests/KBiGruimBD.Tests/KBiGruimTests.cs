using System.Runtime.InteropServices;
using Xunit;

namespace KBiGruimBD.Tests
{
    public class KBiGruimTests
    {
        [Fact]
        public void CallBeforeSetAppserverIsCOMException()
        {
            var bridge = new KBiGruim();
            var ex = Assert.Throws<COMException>(() => bridge.BuscarFechaServidor());
            Assert.StartsWith(typeof(System.NullReferenceException).FullName, ex.Message);
        }
    }
}
