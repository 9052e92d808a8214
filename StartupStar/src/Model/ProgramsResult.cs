/*
 * Plain public fields, which JSONHelper's options include when serializing. MyMap holds one string
 * per language key ("de", "en"), each defaulting to empty.
 */
namespace StartupStar.Model
{
    public class ProgramsResult
    {
        public long count;
        public MyMap displayName = new MyMap();
        public MyMap description = new MyMap();
        public string status;
        public string recommendation;
        public string id;
        public string name;
        public string processName;
        public int __v;
    }

    public class MyMap
    {
        public string de = "";
        public string en = "";
    }
}
