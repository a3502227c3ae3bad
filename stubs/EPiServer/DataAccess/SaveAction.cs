// Stands in for the EPiServer host: the kinds of save the in-memory content store knows.
namespace EPiServer.DataAccess;

/// <summary>One save command (below ActionMask) with modifier flags.</summary>
[Flags]
public enum SaveAction
{
    None = 0,
    SaveAsDraft = 1,
    Publish = 2,
    RequestApproval = 4,
    Schedule = 8,
    Reject = 16,
    ActionMask = 0xFF,
    ForceNewVersion = 0x100,
    ForceCurrentVersion = 0x200,
    SkipValidation = 0x400,
}
