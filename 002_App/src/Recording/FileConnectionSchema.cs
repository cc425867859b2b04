/*
 * Adapts a property collection to ISchemaHolder so a connector definition can add its properties
 * through DefineSchema. GetPropertySchema and Schema both return the collection given to the
 * constructor.
 */
using System.IO.Compression;
using GalteZa;
using GalteZa.Extensions;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using Amazon.S3.Util;
using Dorvetec;

namespace Recording
{
    class FileConnectionSchema : PeriodicStatistics.ISchemaHolder
    {
        private readonly ModelHelpers.AddInPropertyCollection properties;

        public FileConnectionSchema(ModelHelpers.AddInPropertyCollection properties)
        {
            this.properties = properties;
        }
        
        public ModelHelpers.AddInPropertyCollection GetPropertySchema()
        {
            return properties;
        }
        
        public GalteZa.Extensions.IAddInProperties Schema
        {
            get { return GetPropertySchema(); }
        }
    }
}
