/*
 * Creates DmsSynchronizerAccess objects for a token. KpFactories holds one shared IDmsFactory and
 * creates a DmsFactory on first read unless another instance was assigned through the setter.
 */
using WSModule.Adapters;

namespace WSModule.Factories
{
    public class DmsFactory : IDmsFactory
    {
        public IDmsSynchronizerAccess CreateDmsSynchronizerAccess(int token)
        {
            return new DmsSynchronizerAccess(token);
        }
    }
    public static class KpFactories
    {
        private static IDmsFactory dmsFactory;

        public static IDmsFactory DmsFactory { get
            {
                if (dmsFactory == null)
                    dmsFactory = new DmsFactory();
                return dmsFactory;
            } set => dmsFactory = value;
        }
    }
}
