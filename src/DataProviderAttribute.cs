/*
 * Tags a class with an entity type; DataProvider<T> scans the entity's assembly for these tags to
 * pick its provider class.
 */
using System;

namespace FENTATRO.FrameworkV2.DataLayer
{
    [AttributeUsage( AttributeTargets.Class  )]
    public class DataProviderAttribute: Attribute
    {
        private Type _entityType;

        public Type EntityType
        {
            get { return _entityType; }
            
        }

        public DataProviderAttribute(Type entityType)
        {
            _entityType = entityType;
        }
    }
}
