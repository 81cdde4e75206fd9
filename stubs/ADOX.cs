// Stand-in for the ADOX COM library that creates Access databases. There is no Access engine here, so
// Catalog.Create always throws.
using System;

namespace ADOX
{
    public class Catalog
    {
        public object Create(string connectString)
        {
            throw new NotSupportedException("no Access engine: " + connectString);
        }
    }
}
