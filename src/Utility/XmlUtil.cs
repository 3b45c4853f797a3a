/*
 * Loads XML from a string or a file into a DataSet whose tables and columns ReadXml infers from
 * the elements when no schema is included.
 */
using System.Data;
using System.IO;

namespace Utility
{
    public static class XmlUtil
    {
        public static DataSet ConvertXMLToDataSet(string xml)
        {
            DataSet ds = new DataSet();
            ds.ReadXml(new StringReader(xml));
            return ds;
        }

        public static DataSet ConvertXMLFileToDataSet(string path)
        {
            DataSet ds = new DataSet();
            ds.ReadXml(path);
            return ds;
        }
    }
}
