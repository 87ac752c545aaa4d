/*
 * Sends each entry over UDP as a log4net:event XML element, using UdpTarget's sending. The host
 * defaults to the local machine and the port to 878. ProcessField escapes XML characters in every
 * field, but unlike the isolated XML target it does not map nulls or newlines.
 */
using System;
using KellermanSoftware.Common;

namespace KellermanSoftware.NetLoggingLibrary.Targets
{
    [Serializable]
    public class Log4ViewUdpTarget : UdpTarget
    {
        public Log4ViewUdpTarget()
        {
            Name = "Log4ViewUdpTarget";
            CurrentIpAddress = "127.0.0.1";
            MessageFormat = "<log4net:event logger=\"%LoggerName%\" timestamp=\"%8601DateFormat%\" level=\"%LogLevel%\" thread=\"%ProcessName%\" domain=\"%CurrentAppDomain%\" username=\"%UserName%\"><log4net:message>%Message%</log4net:message><log4net:properties><log4net:data name=\"log4jmachinename\" value=\"%MachineName%\" /><log4net:data name=\"log4net:HostName\" value=\"%CurrentAppDomain%\" /><log4net:data name=\"log4net:UserName\" value=\"%UserName%\" /><log4net:data name=\"log4japp\" value=\"%AssemblyName%\" /></log4net:properties><log4net:locationInfo class=\"%Namespace%.%ClassName%\" method=\"%MethodName%\" file=\"%FileName%\" line=\"%LineNumber%\" /></log4net:event>%NewLine%";
            Port = 878;
        }

        override protected string ProcessField(string field) 
        {
            // Newlines inside the message element are kept as they are.
            return Util.ReplaceXMLCharacters(field);
        }
    }
}
