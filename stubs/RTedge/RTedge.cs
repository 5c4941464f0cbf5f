// スタンドイン: エッジランタイム(RTedge)の .NET API の代用品。
// 実機ではこのサービスを読み込むランタイムが提供するもので、ここでは再現しない。
// EgMReset が呼ぶメンバーだけを持ち、タグはプロセス全体で一つの表に置く。
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace RTedge
{
    public class EGDEFINE
    {
        // タグのデータ型
        public enum egTagDataType : ushort
        {
            DATA_TYPE_BOOL = 1,
            DATA_TYPE_SBYTE,
            DATA_TYPE_BYTE,
            DATA_TYPE_SHORT,
            DATA_TYPE_USHORT,
            DATA_TYPE_INT,
            DATA_TYPE_UINT,
            DATA_TYPE_LONG,
            DATA_TYPE_ULONG,
            DATA_TYPE_FLOAT,
            DATA_TYPE_DBL,
            DATA_TYPE_STR,
        }

        // タグトリガー通知(メッセージ250)の1件分
        [StructLayout(LayoutKind.Sequential)]
        public struct EGTAGTRIGINFO
        {
            public int arrNo;   // トリガータグリストの番号
            public int var;     // トリガー値
        }
    }

    public class edge_FW
    {
        public string ServiceRealName = null;
        public List<string> tagTriggerList = new List<string>();

        // システムログ出力(標準出力へ)
        public static void _PrintSysLog(string service, string mode, string format, params string[] args)
        {
            string text = format.Replace("%%", "%");
            if (args.Length > 0)
            {
                text += " " + string.Join(" ", args);
            }
            Console.WriteLine("{0} {1} {2}", service, mode, text);
        }
    }

    public class edge_API
    {
        public delegate int MessageHandler(string senderName, int messNo, byte[] paramArray);

        public class EDGECONFIG
        {
            public MessageHandler mInstMessFunc;
        }

        private class Tag
        {
            public ushort Size;
            public string Address;
            public object Value;
        }

        // プロセス全体のタグ表
        private static readonly Dictionary<string, Tag> Tags = new Dictionary<string, Tag>();

        public edge_FW EGFW = new edge_FW();
        public MessageHandler Handler;

        public EDGECONFIG EDGE_CONFIG_DEFAULT
        {
            get { return new EDGECONFIG(); }
        }

        public int EgInit(EDGECONFIG config)
        {
            Handler = config.mInstMessFunc;
            return 0;
        }

        public int EgFinalize()
        {
            Handler = null;
            return 0;
        }

        public int EgTagCreate(string name, ushort type, ushort size, string address, string comment)
        {
            lock (Tags)
            {
                if (!Tags.ContainsKey(name))
                {
                    Tags[name] = new Tag { Size = size, Address = address };
                }
                return 0;
            }
        }

        public int EgTagWrite(string name, object value)
        {
            lock (Tags)
            {
                if (!Tags.TryGetValue(name, out Tag tag))
                {
                    return -1;
                }
                tag.Value = value;
                return 0;
            }
        }

        public int EgTagRead(string name, ref object value)
        {
            lock (Tags)
            {
                if (!Tags.TryGetValue(name, out Tag tag))
                {
                    return -1;
                }
                value = tag.Value;
                return 0;
            }
        }

        public int EgTagReadString(string name, ref string value, ushort size)
        {
            lock (Tags)
            {
                if (!Tags.TryGetValue(name, out Tag tag))
                {
                    return -1;
                }
                string text = Convert.ToString(tag.Value) ?? "";
                value = text.Length > size ? text.Substring(0, size) : text;
                return 0;
            }
        }

        public int EgTagGetProperty(string name, string property, ref object value)
        {
            lock (Tags)
            {
                if (!Tags.TryGetValue(name, out Tag tag))
                {
                    return -1;
                }
                switch (property)
                {
                    case "Size":
                        value = tag.Size;
                        return 0;
                    case "Address":
                        value = tag.Address;
                        return 0;
                    default:
                        return -1;
                }
            }
        }
    }
}
