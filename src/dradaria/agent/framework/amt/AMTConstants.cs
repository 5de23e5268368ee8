namespace dradaria.agent.framework.amt
{
    /// <summary>
    /// Status codes returned by the Intel AMT firmware's SOAP services.
    /// </summary>
    public static class AMTConstants
    {
        /// <summary>
        /// The PT status codes the module handles. The wireless-profile names stand for the
        /// general firmware codes the wireless service returns in those cases.
        /// </summary>
        public enum INTEL_PT_STATUS : uint
        {
            SUCCESS = 0x0000,
            INTERNAL_ERROR = 0x0001,
            NOT_PERMITTED = 0x0010,
            /// <summary>PT_STATUS_MAX_LIMIT_REACHED: a firmware table is full.</summary>
            MAX_PROFILE_REACHED = 0x0023,
            INVALID_PARAMETER = 0x0024,
            UNSUPPORTED_OEM_NUMBER = 0x0801,
            UNSUPPORTED_BOOT_OPTION = 0x0802,
            INVALID_COMMAND = 0x0803,
            INVALID_SPECIAL_COMMAND = 0x0804,
            INVALID_HANDLE = 0x0805,
            /// <summary>The entry is in use and cannot be removed.</summary>
            PROFILE_ACTIVE = 0x0808,
            /// <summary>PT_STATUS_DUPLICATE: an entry of that name already exists.</summary>
            DUPLICATE_NAME = 0x080A,
            /// <summary>PT_STATUS_NOT_FOUND: no entry of that name.</summary>
            INVALID_PROFILE = 0x0814
        }

        public static string ConvertStatusToString(INTEL_PT_STATUS status)
        {
            switch (status)
            {
                case INTEL_PT_STATUS.SUCCESS:
                    return "Success";
                case INTEL_PT_STATUS.INTERNAL_ERROR:
                    return "Internal error in the Intel AMT firmware";
                case INTEL_PT_STATUS.NOT_PERMITTED:
                    return "The operation is not permitted in the current state";
                case INTEL_PT_STATUS.MAX_PROFILE_REACHED:
                    return "The maximum number of entries has been reached";
                case INTEL_PT_STATUS.INVALID_PARAMETER:
                    return "Invalid parameter";
                case INTEL_PT_STATUS.UNSUPPORTED_OEM_NUMBER:
                    return "Unsupported OEM (IANA) number";
                case INTEL_PT_STATUS.UNSUPPORTED_BOOT_OPTION:
                    return "Unsupported boot option";
                case INTEL_PT_STATUS.INVALID_COMMAND:
                    return "Invalid remote control command";
                case INTEL_PT_STATUS.INVALID_SPECIAL_COMMAND:
                    return "Invalid special command";
                case INTEL_PT_STATUS.INVALID_HANDLE:
                    return "Invalid handle";
                case INTEL_PT_STATUS.PROFILE_ACTIVE:
                    return "The entry is in use";
                case INTEL_PT_STATUS.DUPLICATE_NAME:
                    return "An entry with the same name already exists";
                case INTEL_PT_STATUS.INVALID_PROFILE:
                    return "No entry with that name exists";
            }
            return "Unknown status 0x" + ((uint)status).ToString("X4");
        }
    }
}
