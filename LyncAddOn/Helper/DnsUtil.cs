using System;
using System.Runtime.InteropServices;

namespace LyncAddOn.Helper
{
    public class DnsUtil
    {
        [DllImport("dnsapi", EntryPoint = "DnsQuery_W", CharSet = CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
        private static extern int DnsQuery([MarshalAs(UnmanagedType.VBByRefStr)]ref string pszName, QueryTypes wType, QueryOptions options, int aipServers, ref IntPtr ppQueryResults, int pReserved);

        [DllImport("dnsapi", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern void DnsRecordListFree(IntPtr pRecordList, int FreeType);

        /*
         * The list of types are at
         * http://en.wikipedia.org/wiki/List_of_DNS_record_types
         * */
        private enum QueryTypes
        {
            DNS_TYPE_SRV = 0x0021,
            DNS_TYPE_A = 0x0001,
            DNS_TYPE_MX = 0x000f,
            DNS_TYPE_CERT = 0x0025,
        }

        private enum QueryOptions
        {
            DNS_QUERY_ACCEPT_TRUNCATED_RESPONSE = 0x00000001,
            DNS_QUERY_BYPASS_CACHE = 0x00000008,
            DNS_QUERY_DONT_RESET_TTL_VALUES = 0x00100000,
            DNS_QUERY_NO_HOSTS_FILE = 0x00000040,
            DNS_QUERY_NO_LOCAL_NAME = 0x00000020,
            DNS_QUERY_NO_NETBT = 0x00000080,
            DNS_QUERY_NO_RECURSION = 0x00000004,
            DNS_QUERY_NO_WIRE_QUERY = 0x00000010,
            DNS_QUERY_RESERVED = unchecked((int)0xff000000),
            DNS_QUERY_RETURN_MESSAGE = 0x00000200,
            DNS_QUERY_STANDARD = 0x00000000,
            DNS_QUERY_TREAT_AS_FQDN = 0x00001000,
            DNS_QUERY_USE_TCP_ONLY = 0x00000002,
            DNS_QUERY_WIRE_ONLY = 0x00000100
        }

        private struct SRVRecord
        {
            public IntPtr pNext;
            public string pName;
            public short wType;
            public short wDataLength;
            public int flags;
            public int dwTtl;
            public int dwReserved;
            public IntPtr pNameTarget;
            public ushort wPriority;
            public ushort wWeight;
            public ushort wPort;
            public ushort Pad;
        }

        public static bool GetSRVRecord(string service, out string address, out int port)
        {
            const ushort DNS_TYPE_SRV = 33;
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                throw new NotSupportedException();
            }
            address = null;
            port = 443;
            var pQueryResults = IntPtr.Zero;
            SRVRecord recSRV;
            var retval = DnsQuery(ref service, QueryTypes.DNS_TYPE_SRV,
                                  QueryOptions.DNS_QUERY_STANDARD, 0, ref pQueryResults, 0);
            if (retval != 0)
            {
                return false;
            }
            ushort lowestPriority = ushort.MaxValue;
            var ptr = pQueryResults;
            while (!ptr.Equals(IntPtr.Zero))
            {
                recSRV = (SRVRecord)Marshal.PtrToStructure(ptr, typeof(SRVRecord));
                if (recSRV.wType == DNS_TYPE_SRV && recSRV.wPriority < lowestPriority)
                {
                    lowestPriority = recSRV.wPriority;
                    address = Marshal.PtrToStringAuto(recSRV.pNameTarget);
                    port = recSRV.wPort;
                }
                ptr = recSRV.pNext;
            }
            DnsRecordListFree(pQueryResults, 0);
            return true;
        }
    }
}
