/*
 * Pairs an installer action type with an optional progress percentage.
 */
namespace Norvevik.Antivirus.Installer1.CustomActions.Models;

using Enums;

public class SessionActionInfo
{
    public InstallerActionType Action { get; set; }

    public int? Percentage { get; set; }
}
