// Stand-in for the XML-RPC.NET library (CookComputing.XmlRpc), which no registry serves here: a small
// working XML-RPC client holding only what moBlog calls. A proxy class derives from
// XmlRpcClientProtocol, marks each method with XmlRpcMethod and calls Invoke with its own name.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace CookComputing.XmlRpc
{
    public enum MappingAction { Error, Ignore }

    /// <summary>
    /// With MappingAction.Ignore, members of a struct that a response lacks keep their defaults;
    /// otherwise a missing member is an error.
    /// </summary>
    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class)]
    public class XmlRpcMissingMappingAttribute : Attribute
    {
        private MappingAction action;
        public XmlRpcMissingMappingAttribute(MappingAction action)
        {
            this.action = action;
        }
        public MappingAction Action
        {
            get { return action; }
        }
    }

    /// <summary>
    /// The XML-RPC method that a proxy method calls.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class XmlRpcMethodAttribute : Attribute
    {
        private string method;
        public XmlRpcMethodAttribute(string method)
        {
            this.method = method;
        }
        public string Method
        {
            get { return method; }
        }
    }

    /// <summary>
    /// A fault answered by the server.
    /// </summary>
    public class XmlRpcFaultException : Exception
    {
        private int faultCode;
        private string faultString;
        public XmlRpcFaultException(int faultCode, string faultString) : base(faultString)
        {
            this.faultCode = faultCode;
            this.faultString = faultString;
        }
        public int FaultCode
        {
            get { return faultCode; }
        }
        public string FaultString
        {
            get { return faultString; }
        }
    }

    /// <summary>
    /// Base of a client proxy: serializes a call, POSTs it to Url and reads the answer.
    /// </summary>
    public class XmlRpcClientProtocol
    {
        /// <summary>
        /// Url is the only connection setting in this stub: the request has no credentials,
        /// timeout, user agent or proxy to set, which XML-RPC.NET's client protocol exposes as
        /// properties.
        /// </summary>
        private string url;
        public string Url
        {
            get { return url; }
            set { url = value; }
        }

        /// <summary>
        /// Calls the XML-RPC method named by the XmlRpcMethod attribute of this proxy's method
        /// methodName, and returns the answer as that method's return type.
        /// </summary>
        protected object Invoke(string methodName, params object[] parameters)
        {
            MethodInfo method = GetType().GetMethod(methodName);
            XmlRpcMethodAttribute rpc = (XmlRpcMethodAttribute)Attribute.GetCustomAttribute(method, typeof(XmlRpcMethodAttribute));
            XElement call = new XElement("methodCall", new XElement("methodName", rpc.Method),
                new XElement("params", parameters.Select(p => new XElement("param", Serialize(p)))));
            byte[] body = Encoding.UTF8.GetBytes(call.ToString(SaveOptions.DisableFormatting));
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "text/xml";
            using (Stream s = request.GetRequestStream())
                s.Write(body, 0, body.Length);
            XElement response;
            using (WebResponse r = request.GetResponse())
            using (Stream s = r.GetResponseStream())
                response = XElement.Load(s);
            XElement fault = response.Element("fault");
            if (fault != null)
            {
                XElement members = fault.Element("value").Element("struct");
                Func<string, string> member = name => members.Elements("member").First(m => m.Element("name").Value == name).Element("value").Value;
                throw new XmlRpcFaultException(int.Parse(member("faultCode")), member("faultString"));
            }
            return Deserialize(response.Element("params").Element("param").Element("value"), method.ReturnType);
        }

        /// <summary>
        /// Serialize writes only strings, ints, bools, DateTimes, byte arrays and arrays by their
        /// own XML-RPC types; any other value, a double included, goes to the struct branch, which
        /// reads only public fields and skips null ones. XML-RPC.NET writes a double as a double
        /// value and also maps public properties.
        /// </summary>
        static XElement Serialize(object value)
        {
            XElement content;
            if (value is string)
                content = new XElement("string", value);
            else if (value is int)
                content = new XElement("i4", value);
            else if (value is bool)
                content = new XElement("boolean", (bool)value ? 1 : 0);
            else if (value is DateTime)
                content = new XElement("dateTime.iso8601", ((DateTime)value).ToString("yyyyMMdd'T'HH:mm:ss", CultureInfo.InvariantCulture));
            else if (value is byte[])
                content = new XElement("base64", Convert.ToBase64String((byte[])value));
            else if (value is Array)
                content = new XElement("array", new XElement("data", ((Array)value).Cast<object>().Select(Serialize)));
            else // a struct from the public fields that are set
                content = new XElement("struct", value.GetType().GetFields().Where(f => f.GetValue(value) != null).Select(
                    f => new XElement("member", new XElement("name", f.Name), Serialize(f.GetValue(value)))));
            return new XElement("value", content);
        }

        static object Deserialize(XElement value, Type type)
        {
            XElement typed = value.Elements().FirstOrDefault();
            switch (typed == null ? "string" : typed.Name.LocalName)
            {
                case "array":
                    XElement[] items = typed.Element("data").Elements("value").ToArray();
                    Array array = Array.CreateInstance(type.GetElementType(), items.Length);
                    for (int i = 0; i < items.Length; i++)
                        array.SetValue(Deserialize(items[i], type.GetElementType()), i);
                    return array;
                case "struct":
                    object result = Activator.CreateInstance(type);
                    XmlRpcMissingMappingAttribute mapping = (XmlRpcMissingMappingAttribute)Attribute.GetCustomAttribute(type, typeof(XmlRpcMissingMappingAttribute));
                    foreach (FieldInfo field in type.GetFields())
                    {
                        XElement member = typed.Elements("member").FirstOrDefault(m => m.Element("name").Value == field.Name);
                        if (member != null)
                            field.SetValue(result, Deserialize(member.Element("value"), field.FieldType));
                        else if (mapping == null || mapping.Action == MappingAction.Error)
                            throw new FormatException("The response has no member " + field.Name + " of " + type.Name);
                    }
                    return result;
                case "boolean":
                    return typed.Value == "1";
                case "dateTime.iso8601":
                    return DateTime.ParseExact(typed.Value.TrimEnd('Z'), "yyyyMMdd'T'HH:mm:ss", CultureInfo.InvariantCulture);
                case "base64":
                    return Convert.FromBase64String(typed.Value);
                default:
                    return Convert.ChangeType(value.Value, type, CultureInfo.InvariantCulture);
            }
        }
    }
}
