// Stand-in for the bigger program's account contracts (Contract.Central), which are outside this project: why the
// user's settings are (re)loaded, the results its accounts hub sends on sign-in and sign-out, and the signed-in
// user's info with its token.
using System.Runtime.Serialization;

namespace Contract.Central
{
    [DataContract]
    public enum UserSettingsChangedEnum
    {
        [EnumMember]
        Login
    }

    [DataContract]
    public enum SynapseLoginResult
    {
        [EnumMember]
        Success
    }

    [DataContract]
    public enum SynapseLogoutReason
    {
        [EnumMember]
        UserRequested
    }

    [DataContract]
    public class IxtelinUserInfo
    {
        [DataMember]
        public string Token { get; set; }
    }
}
