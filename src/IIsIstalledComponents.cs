/*
 * Holds one installed-component registry entry: its value name and integer data.
 */
namespace MeldaVia
{
    public class IIsIstalledComponents
    {
        public string Name = "";
        public int Value = 0;

        public IIsIstalledComponents(string n = "", int v = 0) { Name = n; Value = v; }
    }
}
