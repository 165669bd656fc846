//Stand-in for Interop.tsObjectFactory, the COM object factory: creates the class registered under a CLSID,
//here a class of this assembly whose GUID is that CLSID, asked for through one of its interfaces.
using System;
using System.Linq;

namespace Interop.tsObjectFactory
{
    public class ObjectFactory
    {
        public object CreateObjectEx(Guid clsid, Guid iid)
        {
            Type type = typeof(ObjectFactory).Assembly.GetTypes().FirstOrDefault(t => t.IsClass && t.GUID == clsid);
            if (type == null)
            {
                throw new ArgumentException("Class " + clsid + " is not registered.");
            }
            if (!type.GetInterfaces().Any(i => i.GUID == iid))
            {
                throw new InvalidCastException("Class " + type.Name + " does not support interface " + iid + ".");
            }
            return Activator.CreateInstance(type);
        }
    }
}
