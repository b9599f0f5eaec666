// Stand-in for the CIP message types (RA.UDC.Utilities.Message): explicit requests and the responses read back from a connection.
using System;

namespace RA.UDC.Utilities.Message
{
    public enum ObjectClass : uint
    {
        Identity = 1,
    }

    // The object a request is addressed to: class, instance, and whether the path uses logical segments.
    public sealed class Ioi
    {
        public Ioi(uint classId, int instance, bool logicalSegments)
        {
            this.ClassId = classId;
            this.Instance = instance;
            this.LogicalSegments = logicalSegments;
        }

        public uint ClassId { get; }

        public int Instance { get; }

        public bool LogicalSegments { get; }
    }

    public class CipMessage
    {
        public byte ServiceNumber { get; set; }

        public Ioi IOI { get; set; }

        public static Ioi CreateIoi(uint classId, int instance, bool logicalSegments)
        {
            return new Ioi(classId, instance, logicalSegments);
        }
    }

    // Status of a response: general status 0 is success; Header describes it for logging.
    public class ResponseResult
    {
        public ResponseResult(byte generalStatus, string header)
        {
            this.GeneralStatus = generalStatus;
            this.Header = header;
        }

        public byte GeneralStatus { get; }

        public string Header { get; }

        public bool IsSuccess()
        {
            return this.GeneralStatus == 0;
        }
    }

    public class OnlineResponseMessage
    {
        public OnlineResponseMessage(ResponseResult result, byte[] data)
        {
            this.Result = result;
            this.Data = data;
        }

        public ResponseResult Result { get; }

        public byte[] Data { get; }
    }
}
