/*
 * Result codes for the command-line flow, which SilentMode.Start returns and prints in hex: 0 to 2
 * report read or update outcomes, 0xF0-range values dock failures, 0xF00-range values tool-package
 * failures, and -1 an unsupported command.
 */
namespace DFUU.Status
{
    public enum Status
    {
        SUCCESS                         = 0,
        DOCK_FW_NEED_TO_UPDATE          = 1,
        ALL_DOCK_FW_UP_TO_DATE          = 2,

        ERR_DOCK_NOT_DETECTED           = 240,  // 0xF0

        ERR_READ_VERSION_FAILURE        = 241,  // 0xF1

        ERR_UPDATE_FAILURE              = 242,  // 0xF2

        ERR_TOOL_PACKAGE_INVALID        = 3840, // 0xF00
        ERR_TOOL_UNPACK_FAILURE         = 3841, // 0xF01
        ERR_TOOL_BOX_DOES_NOT_EXIST     = 3842, // 0xF02
        ERR_TOOL_NOT_PACKAGED           = 3843, // 0xF03
        ERR_TOOL_MULTIPLE_EXECUTE       = 3844, // 0xF04

        ERR_COMMAND_NOT_SUPPORT         = -1,
    }
}
