<%@ WebService Language="C#" Class="Service" %>
// Stand-in for the Feedback server's licence service, which holds Pulse's licence. Like any licence
// server's stand-in it always refuses: the trial has expired, no enterprise edition, no users allowed.
using System.Web.Services;
using System.Xml.Serialization;

[WebService(Namespace = "http://madcapsoftware.org/")]
public class Service : WebService
{
    [WebMethod]
    public PulseConfiguration GetPulseConfiguration()
    {
        return new PulseConfiguration();
    }
}

public class PulseConfiguration
{
    [XmlAttribute]
    public bool InTrial = true;
    [XmlAttribute]
    public bool TrialStatus = true;
    [XmlAttribute]
    public bool IsSubscriptionType = false;
    [XmlAttribute]
    public bool SubscriptionKeyStatus = false;
    [XmlAttribute]
    public bool IsEnterprise = false;
    [XmlAttribute]
    public int AllowedInternalUsers = 0;
    [XmlAttribute]
    public int AllowedExternalUsers = 0;
}
