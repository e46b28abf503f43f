/*
 * One log entry: source class, method, entry type, position label and message text.
 */
namespace Com.Toolkit.ThreadEx
{
    public class LogRecordInfo
    {
        public string ClassName { get; set; }

        public string MethodName { get; set; }

        public string Type { get; set; }

        public string Position { get; set; }

        public string Content { get; set; }
    }
}
