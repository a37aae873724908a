/*
 * Declares the data classes and flag and return-code enums exchanged with a native library, plus
 * two disposable wrapper classes. DnJftCls owns a 16-byte native block, forwards variable
 * declarations to DnJftNative.jft_DeclareVar, and records each result as the last error number and
 * message. DnUProcApiCls holds a native data buffer that only grows, a try-once lock, and a
 * last-error message. Both classes guard their last-error state with a spin lock built from an int
 * counter that starts at 1. In both classes, Dispose or the finalizer frees the native memory the
 * class allocated.
 */
using System;
using System.Linq;
using SFLAPI_DNTES = DnSflApi.DNTES;
namespace DnJft
{
    /// <summary>
    /// Describes one parameter: its name, a description, a value type from DNJFT_ICT_FPT_PARAM_TYPE
    /// and a bit set of DNJFT_ICT_FPT_PARAM_FLAGS.
    /// </summary>
    public class DNJFT_ICT_FPT_PARAM_INFO
    {
        public string Name;
        public string Description;
        public DNJFT_ICT_FPT_PARAM_TYPE Type;
        /// <summary>
        /// Stored as a plain uint, so several enum bits are OR-ed and cast, for example
        /// REQUIRED_PARAM_PV_JFT | PROJECT_PARAM gives 0x4002.
        /// </summary>
        public uint Flags; /* @see DNJFT_PI_FLG_* */
    }
    /// <summary>
    /// Name and value pair; the value is held as a string whatever the parameter's declared type.
    /// </summary>
    public class DNJFT_ICT_FPT_PARAM
    {
        public string Name;
        public string Value;
    }
    /// <summary>
    /// Input settings; Flags takes bits from DNJFT_INIT_FLAGS and IctFptParameters holds name and
    /// value pairs.
    /// </summary>
    public class DNJFT_INIT_INFO
    {
        public uint Flags; /* @see DNJFT_INIT_FLG_* */
        public string ProjectPath;
        public string ProjectName;
        public string BScanCtrlInterface;
        public DNJFT_STARTUP_MODE StartupMode;
        public DnSflApi.DNTSS StartState;
        public string IctFptTesterName;
        public DNJFT_ICT_FPT_PARAM[] IctFptParameters;
    }
    /// <summary>
    /// Close settings; Flags takes bits from DNJFT_CLOSE_FLAGS.
    /// </summary>
    public class DNJFT_CLOSE_INFO
    {
        public uint Flags; /* @see DNJFT_CLOSE_FLG_* */
        public SFLAPI_DNTES EndState;
    }
    /// <summary>
    /// Argument of DnJft_DeclareVar: VarName is declared under AliasName, and either may be null.
    /// </summary>
    public class DNJFT_VAR_DEF
    {
        public string AliasName;
        public string VarName;
    }
    /// <summary>
    /// Each member is a single bit, so members combine by OR; the low twelve bits are REQUIRED,
    /// OPTIONAL and IGNORED, each crossed with PV or SYM and with DPC_EXEC or JFT.
    /// </summary>
    public enum DNJFT_ICT_FPT_PARAM_FLAGS : uint
    {
        DNJFT_PI_FLG_REQUIRED_PARAM_PV_DPC_EXEC = 0x00000001,
        DNJFT_PI_FLG_REQUIRED_PARAM_PV_JFT = 0x00000002,
        DNJFT_PI_FLG_REQUIRED_PARAM_SYM_DPC_EXEC = 0x00000004,
        DNJFT_PI_FLG_REQUIRED_PARAM_SYM_JFT = 0x00000008,
        DNJFT_PI_FLG_OPTIONAL_PARAM_PV_DPC_EXEC = 0x00000010,
        DNJFT_PI_FLG_OPTIONAL_PARAM_PV_JFT = 0x00000020,
        DNJFT_PI_FLG_OPTIONAL_PARAM_SYM_DPC_EXEC = 0x00000040,
        DNJFT_PI_FLG_OPTIONAL_PARAM_SYM_JFT = 0x00000080,
        DNJFT_PI_FLG_IGNORED_PARAM_PV_DPC_EXEC = 0x00000100,
        DNJFT_PI_FLG_IGNORED_PARAM_PV_JFT = 0x00000200,
        DNJFT_PI_FLG_IGNORED_PARAM_SYM_DPC_EXEC = 0x00000400,
        DNJFT_PI_FLG_IGNORED_PARAM_SYM_JFT = 0x00000800,
        DNJFT_PI_FLG_MULTI_INSTANCE_PARAM = 0x00001000,
        DNJFT_PI_FLG_APPLICATION_PARAM = 0x00002000,
        DNJFT_PI_FLG_PROJECT_PARAM = 0x00004000,
        DNJFT_PI_FLG_PARPIN_CONTROLLER_PARAM = 0x00008000,
    }
    /// <summary>
    /// Numbering starts at 1, so the default 0 of a new DNJFT_ICT_FPT_PARAM_INFO.Type matches no
    /// member.
    /// </summary>
    public enum DNJFT_ICT_FPT_PARAM_TYPE : uint
    {
        DNJFT_PI_TYPE_PATH_STR = 1,
        DNJFT_PI_TYPE_PATH_FILE_STR = 2,
        DNJFT_PI_TYPE_STRING_STR = 3,
        DNJFT_PI_TYPE_BOOL_STR = 4,
        DNJFT_PI_TYPE_INT8_STR = 5,
        DNJFT_PI_TYPE_INT16_STR = 6,
        DNJFT_PI_TYPE_INT32_STR = 7,
        DNJFT_PI_TYPE_UINT8_STR = 8,
        DNJFT_PI_TYPE_UINT16_STR = 9,
        DNJFT_PI_TYPE_UINT32_STR = 10,
    }
    /// <summary>
    /// Single-bit values meant to be OR-ed into DNJFT_INIT_INFO.Flags.
    /// </summary>
    public enum DNJFT_INIT_FLAGS : uint
    {
        DNJFT_INIT_FLG_USE_CON_FILE = 0x00000001,
        DNJFT_INIT_FLG_USE_ICT_FPT_TESTER = 0x00000002,
        DNJFT_INIT_FLG_ASSUME_TAPS_ENABLED = 0x00000004
    }
    /// <summary>
    /// Three settings, with 0 as OFF.
    /// </summary>
    public enum DNJFT_OOO_TYPE : int
    {
        DNJFT_OOO_OFF = 0,
        DNJFT_OOO_ON = 1,
        DNJFT_OOO_OPTIMIZED = 2,
    }
    public enum DNJFT_OO_TYPE : int
    {
        DNJFT_OO_OFF = 0,
        DNJFT_OO_ON = 1,
    }
    /// <summary>
    /// Only DNJFT_FUNCTION_PASSED (0) means success; DnJft_DeclareVar turns any other value into
    /// its message with ToString, so renaming a member changes the text callers see.
    /// </summary>
    public enum DNJFT_RETURN_VALUE : int
    {
        DNJFT_INVALID_PARAMETER_1 = 9001,
        DNJFT_INVALID_PARAMETER_2 = 9002,
        DNJFT_INVALID_PARAMETER_3 = 9003,
        DNJFT_INVALID_PARAMETER_4 = 9004,
        DNJFT_INVALID_PARAMETER_5 = 9005,
        DNJFT_INVALID_PARAMETER_6 = 9006,
        DNJFT_HANDLE_LOCKED = 9010,
        DNJFT_INVALID_ICT_FPT_PARAMS_REF = 9011,
        DNJFT_MEM_ALLOC_FAILED = 9012,
        DNJFT_DNJFTCLS_NOT_INITIALIZED = 9013,
        DNJFT_INTERNAL_ERROR = 9014,
        DNJFT_INVALID_BOARD_NAME = 9015,
        DNJFT_INVALID_DEVICE_NAME = 9016,
        DNJFT_INVALID_CONFIGURATION_NAME = 9017,
        DNJFT_INVALID_INSTRUCTION_NAME = 9018,
        DNJFT_INVALID_GROUP_NAME = 9019,
        DNJFT_INVALID_VARIABLE_NAME = 9020,
        DNJFT_DNJFTCLS_ALREADY_INITIALIZED = 9021,
        DNJFT_ICT_FPT_INFO_FUNC_ERROR = 9022,
        DNJFT_STILL_OPEN_DNUPROCAPICLS_CLASSES = 9023,
        DNJFT_PAR_INVALID_VARIABLE = 5220,                    // Invalid variable name
        DNJFT_PAR_INVALID_VAR_VALUE = 5221,                   // Integer value not correct
        DNJFT_NOT_INITIALIZED_MEMBER = 5222,                  // Member variable not initialized
        DNJFT_PAR_CANNOT_SENSE = 5223,                        // Can't sense values thru ICT plugin
        DNJFT_PAR_CANNOT_DRIVE = 5224,                        // Can't drive values thru ICT plugin
        DNJFT_PAR_CANNOT_LOAD_ICT_PLUGIN = 5225,              // Can't load ICT supplied plugin	
        DNJFT_PAR_ICT_NOT_INITIALIZED = 5226,
        /* Some possible upstream-returnvalues from parallel plugins (error-numbers bigger than 0x0FFF) */
        DNJFT_PAR_FUNCTION_FAILED = 5202,
        DNJFT_PAR_INVALID_HANDLE = 5207,
        DNJFT_ERR_MULTIDROP_NOT_SUPPORTED = 46,
        DNJFT_ERR_CFR_CNN_MISSING = 45,
        DNJFT_ERR_CNNFILE_CREATE = 44,
        DNJFT_ERR_CFR_SYS_ERROR = 43,
        DNJFT_ERR_CONFILE_READ = 42,
        DNJFT_ERR_NOT_SUPPORTED = 48,
        DNJFT_ERR_PARSING_CNN = 47,
        DNJFT_VARIABLE_NAME_TOO_LONG = 5008,
        DNJFT_CONFIG_NAME_TOO_LONG = 5007,
        DNJFT_CONTROLLER_SPEC_TOO_LONG = 5006,
        DNJFT_PROJ_FILESPEC_TOO_LONG = 5005,
        DNJFT_PROJ_PATHSPEC_TOO_LONG = 5004,
        DNJFT_GEN_FILESPEC_TOO_LONG = 5003,
        DNJFT_VDF_FILESPEC_TOO_LONG = 5002,
        DNJFT_TPL_FILESPEC_TOO_LONG = 5001,
        DNJFT_CHAIN_VARIABLE_TOO_LONG = 5010,
        DNJFT_TPL_FILESPEC_MISSING = 5011,
        DNJFT_VDF_FILESPEC_MISSING = 5012,
        DNJFT_GEN_FILESPEC_MISSING = 5013,
        DNJFT_PROJ_PATHSPEC_MISSING = 5014,
        DNJFT_PROJ_FILESPEC_MISSING = 5015,
        DNJFT_CONTROLLER_SPEC_MISSING = 5016,
        DNJFT_CONFIG_NAME_MISSING = 5017,
        DNJFT_VARIABLE_NAME_MISSING = 5018,
        DNJFT_CHAIN_VARIABLE_MISSING = 5020,
        DNJFT_ALIAS_EXISTING = 34,
        DNJFT_GROUP_NOT_FOUND = 35,
        DNJFT_VAR_VALUE_ERROR = 36,
        DNJFT_GROUP_MEMBER_ERROR = 37,
        DNJFT_GROUP_EMPTY_ERROR = 38,
        DNJFT_ILLEGAL_GROUP_NAME = 40,
        DNJFT_DEVICE_NOT_FOUND_ERROR = 39,
        DNJFT_DECLGRP_EXISTING_ERROR = 33,
        DNJFT_TEST_GROUP_ERROR = 32,
        DNJFT_TEST_HIGH_ERROR = 31,
        DNJFT_TEST_LOW_ERROR = 30,
        DNJFT_LICENSE_ERROR = 25,
        /* DNJFT_SFL_CONTROLLER_TIMEOUT direct from SFL-API(!) */
        DNJFT_SFL_CONTROLLER_TIMEOUT = 24327,
        DNJFT_SFL_FREQUENCY_HIGH = 24326,
        DNJFT_SFL_CONTROLLER_STATE = 24323,
        DNJFT_SFL_CONTROLLER_ACTIVE = 24322,
        DNJFT_SFL_ILL_PARAMETER = 24321,
        DNJFT_SFL_CURR_STATE_UNKNOWN = 24320,
        DNJFT_SFL_ILL_STABLE_STATE = 24319,
        DNJFT_SFL_ILL_POD_TYPE = 24318,
        DNJFT_SFL_ILL_TAP_VOLTAGE = 24317,
        DNJFT_SFL_CONTROLLER_ADDRESS = 24316,
        DNJFT_SFL_TAP_NOT_VALID = 24315,
        DNJFT_SFL_MEM_BOUND_ERROR = 24314,
        DNJFT_SFL_MEMORY_ACCESS_ERROR = 24313,
        DNJFT_SFL_POD_ACCESS = 24312,
        DNJFT_SFL_CONTROLLER_ACCESS = 24308,
        DNJFT_SFL_NO_AUTHORISATION = 24206,
        DNJFT_SFL_SUSPEND_INFO_ERROR = 24070,
        DNJFT_SFL_GANGING_ACTIVE = 24069,
        DNJFT_SFL_TAP_STATE_ERROR = 24066,
        DNJFT_SFL_TAP_CONNECTED = 24065,
        DNJFT_SFL_WRONG_TAP_MASK = 24064,
        DNJFT_SFL_HANDLE_ERROR = 24061,
        DNJFT_SFL_NOT_PIR_PDR = 24046,
        DNJFT_SFL_STABLE_STATE_ERROR = 24045,
        DNJFT_SFL_OPTION_NOT_SUPPORTED = 24027,
        DNJFT_SFL_ILLEGAL_TAP_ID = 24022,
        DNJFT_SFL_VALUE_OUT_OF_RANGE = 24012,
        DNJFT_SFL_INTERNAL_ERROR = 24011,
        DNJFT_SFL_MALLOC_ERROR = 24010,
        DNJFT_SFL_WRONG_PARAMETER = 24005,
        DNJFT_SFL_ERROR = 24001,
        DNJFT_SFL_UNKNOWN_ERROR = 24999,
        DNJFT_SFLAPI_SFL_VER_FILE_ERROR = 244,
        DNJFT_SFLAPI_SFL_VER_INFO_ERROR = 243,
        DNJFT_SFLAPI_SFL_LOAD_ERROR = 242,
        DNJFT_SFLAPI_SFL_NOLIB_ERROR = 241,
        DNJFT_OPEN_CONTROLLER_ERROR = 24,
        DNJFT_INVALID_INTERFACE_TYPE = 23,
        DNJFT_VDF_INVALID_BOARD_NAME = 2227,
        DNJFT_VDF_INSTRUCTION_MUST_HAVE_BIN = 2226,
        DNJFT_VDF_DATAREG_LENGTH_NOT_OK = 2225,
        DNJFT_VDF_INSTRUCTION_LENGTH_NOT_OK = 2224,
        DNJFT_VDF_COULD_NOT_CREATE_INSTRUCTION = 2223,
        DNJFT_VDF_COULD_NOT_REPLACE_INSTRUCTION = 2222,
        DNJFT_VDF_COULD_NOT_COPY_DR_TEMPLATE = 2221,
        DNJFT_VDF_COULD_NOT_GENERATE_CONFIG = 2220,
        DNJFT_VDF_INSTRUCTION_NOT_IN_GEN = 2219,
        DNJFT_VDF_COMPONENT_ALREADY_DEFINED = 2218,
        DNJFT_VDF_COMPONENT_DOES_NOT_EXIST = 2217,
        DNJFT_VDF_TAP_ALREADY_DEFINED = 2216,
        DNJFT_VDF_CONFIG_NOT_DEFINED = 2215,
        DNJFT_VDF_VARIABLE_ALREADY_DEFINED = 2214,
        DNJFT_VDF_CONFIG_ALREADY_DEFINED = 2213,
        DNJFT_VDF_INTERNAL_ERROR = 2212,
        DNJFT_VDF_ALLOC_MEM_ERROR = 2211,
        DNJFT_VDF_READ_KEYWORD_ERROR = 2205,
        DNJFT_VDF_CONF_NOT_ACCORDING_TO_GEN = 2204,
        DNJFT_VDF_CELLSPEC_NOT_IN_GEN = 2203,
        DNJFT_VDF_FILE_NOT_SPECIFIED_ERROR = 2202,
        DNJFT_VDF_FILE_NOT_FOUND_ERROR = 2201,
        DNJFT_VDF_READ_ERROR = 22,
        DNJFT_NO_CURRENT_CONFIG_ERROR = 2106,
        DNJFT_NULL_POINTER_ERROR = 2105,
        DNJFT_GEN_INSTRUCTION_NOT_FOUND_ERROR = 2104,
        DNJFT_GEN_DEVICE_NOT_FOUND_ERROR = 2103,
        DNJFT_GEN_TAP_NOT_FOUND_ERROR = 2102,
        DNJFT_GEN_FILE_NOT_FOUND_ERROR = 2101,
        DNJFT_GEN_READ_ERROR = 21,
        DNJFT_SET_POD_SIGNAL_ERROR = 203,
        DNJFT_AFTER_TMS_RESET_ERROR = 202,
        DNJFT_WAIT_TCK_ERROR = 201,
        DNJFT_REMOVE_ERROR = 20,
        DNJFT_SET_VOLTAGE_ERROR = 19,
        DNJFT_SET_FREQ_ERROR = 18,
        DNJFT_INVALID_CONTROLLER = 17,
        DNJFT_DATA_SHIFT_ERROR = 16,
        DNJFT_TAP_RESET_ERROR = 15,
        DNJFT_VAR_SIZE_TOO_SMALL = 14,
        DNJFT_INVALID_VAR_VALUE = 13,
        DNJFT_VAR_CONFIG_ERROR = 12,
        DNJFT_INVALID_CONFIG = 11,
        DNJFT_INVALID_VARIABLE = 10,
        DNJFT_CANCELLED = 8,
        DNJFT_INVALID_HANDLE = 7,
        DNJFT_WARNING = 3,
        DNJFT_FUNCTION_FAILED = 2,
        DNJFT_FUNCTION_PASSED = 0,
    }
    /// <summary>
    /// Result codes for DnUProcApiCls; 0 is success, and DNJFT_UPROC_CLASS_LOCKED is what
    /// ObtainLock returns when the lock is taken.
    /// </summary>
    public enum DNJFT_UPROCAPI_RETURN_VALUE : int
    {   
        DNJFT_UPROC_OK = 0,
        DNJFT_UPROC_NOT_INITIALIZED = 1,
        DNJFT_UPROC_ERROR = 2,
        DNJFT_UPROC_FUNCTION_UNSUPPORTED = 3,
        DNJFT_UPROC_UPROC_DLL_MISSING = 8,
        DNJFT_UPROC_UPROC_DLL_ERROR = 9,
        DNJFT_UPROC_MALLOC_FAILED = 10,
        DNJFT_UPROC_LICENSE_ERROR = 11,
        DNJFT_UPROC_BAD_BOARDNAME = 12,
        DNJFT_UPROC_NO_DEVICENAME = 13,
        DNJFT_UPROC_BAD_DEVICENAME = 14,
        DNJFT_UPROC_DECLARE_GROUP_FAILED = 15,
        DNJFT_UPROC_DEFINE_INSTRUCTION_FAILED = 16,
        DNJFT_UPROC_CLASS_LOCKED = 9500,
        DNJFT_UPROC_CLASS_ALREADY_INITIALIZED = 9501,
        DNJFT_UPROC_CLASS_NOT_INITIALIZED = 9502,
        DNJFT_UPROC_ARRAY_TOO_SMALL = 9503,
        DNJFT_UPROC_MEMORY_ALLOCATION_FAILED = 9504,
        DNJFT_UPROC_DNJFTCLS_CLASS_LOCKED = 9600,
        DNJFT_UPROC_DNJFTCLS_CLASS_NOT_INITIALIZED = 9601,
        DNJFT_UPROC_INVALID_DNJFT_CLASS = 9602
    }
    /// <summary>
    /// The only member is 1, so the default 0 of DNJFT_INIT_INFO.StartupMode matches no member.
    /// </summary>
    public enum DNJFT_STARTUP_MODE : int
    {
        DNJFT_STARTUP_MODE_ALL_SAFE = 1,
    }
    /// <summary>
    /// Single-bit values for DNJFT_CLOSE_INFO.Flags.
    /// </summary>
    public enum DNJFT_CLOSE_FLAGS : uint
    {
        DNJFT_CLOSE_FLG_LEAVE_TAPS_POWERED = 0x00000001,
    }
    /// <summary>
    /// Holds a native block for its lifetime and keeps the last error number and message, which
    /// DnJft_DeclareVar writes and DnJft_GetLastError reads under one spin lock.
    /// </summary>
    public class DnJftCls : IDisposable
    {
        /// <summary>
        /// 16 bytes allocated in the constructor and set to null once freed; several methods test
        /// for null before freeing.
        /// </summary>
        unsafe DnJftBase* mBase;

           /// <summary>
           /// Lock counter: 1 means free; a caller that decrements it to 0 holds the lock and must
           /// increment it back.
           /// </summary>
           int LastErrorSema = 1;
           string LastErrorMsg = "No error";
        
        /// <summary>
        /// Paired with LastErrorMsg; the two are only read or written together inside the lock.
        /// </summary>
        DNJFT_RETURN_VALUE LastErrorNr = DNJFT_RETURN_VALUE.DNJFT_FUNCTION_PASSED;

        /// <summary>
        /// Copies both strings to unmanaged ANSI memory, calls the native declare, frees the copies
        /// and returns the raw native result without touching the last-error state.
        /// </summary>
        private unsafe int DnJft_DeclareVarInt(String DnAlias,String DnVarName)
        {
	        sbyte* DnAliasAnsi = null;
            sbyte* DnVarNameAnsi = null;

	    // Malloc and convert string
        if (DnAlias != null)
        {
            // StringToHGlobalAnsi allocates an unmanaged copy in the system ANSI code page, which
            // must be released with FreeHGlobal; characters the code page lacks are replaced.
            DnAliasAnsi = (sbyte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(DnAlias);
        }

        if (DnVarName != null)
        {
            DnVarNameAnsi = (sbyte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(DnVarName);
	    }

        // A null string is passed as a null pointer; the pointers stay valid only until the frees
        // below.
        int res = DnJftNative.jft_DeclareVar(DnAliasAnsi, DnVarNameAnsi);

	    // Free converted string
	    if (DnAliasAnsi != null)
		    System.Runtime.InteropServices.Marshal.FreeHGlobal((IntPtr)DnAliasAnsi);
	    // The copies are released whatever the native call returned, so no failure path leaks
	    // them.
	    if (DnVarNameAnsi != null)
		    System.Runtime.InteropServices.Marshal.FreeHGlobal((IntPtr)DnVarNameAnsi);

        return res;

        }    

	    /// <summary>
	    /// Allocates the native block and writes its fields.
	    /// </summary>
	    public unsafe DnJftCls()
	    {
            // NativeMemory.Alloc leaves the memory uninitialized; the four writes set the int at
            // offset 0 to 1, the byte at 4 to 0, the int at 8 to 0 and the int at 12 to 1, so
            // bytes 5 to 7 keep whatever the allocation held.
            mBase = (DnJftBase*)System.Runtime.InteropServices.NativeMemory.Alloc(16);
		    if(mBase!=null)
		    {
			    *(int*)mBase=1;
			    *((sbyte*)mBase + 4)=0;
			    *(int*)((byte*)mBase + 8) = 0;
			    *(int*)((byte*)mBase + 12) = 1;
		    }

		    return;
	    } // public DnJftCls

	    /// <summary>
	    /// Frees the block and nulls the pointer, so later calls do nothing.
	    /// </summary>
	    private unsafe void DeleteBase()
	    {
		    if(mBase!=null)
		    {
			    System.Runtime.InteropServices.NativeMemory.Free(mBase);
			    mBase=null;
		    }
		    return ;
	    }/* DeleteBase */

	    /// <summary>
	    /// Same body as DeleteBase; this is the variant the finalizer path calls.
	    /// </summary>
	    private unsafe void DeleteBaseOnFinalize()
	    {
		    if(mBase!=null)
		    {
			    System.Runtime.InteropServices.NativeMemory.Free(mBase);
			    mBase=null;
		    }
		    return;
	    }/* DeleteBaseOnFinalize */

	    /// <summary>
	    /// Returns the block's address cast to uint as the id, so it is the low 32 bits in a 64-bit
	    /// process and 0 after the block is freed; the result is always PASSED.
	    /// </summary>
	    public unsafe DNJFT_RETURN_VALUE DnJft_GetDnJftClsId(ref uint DnId)
	    {
		    DnId = (uint) mBase;
		
		    return DNJFT_RETURN_VALUE.DNJFT_FUNCTION_PASSED;
	    }

	    /// <summary>
	    /// Returns the number and message stored by the most recent DnJft_DeclareVar, or PASSED and
	    /// "No error" if none has run.
	    /// </summary>
	    public DNJFT_RETURN_VALUE DnJft_GetLastError(ref string DnErrMsg) 
	    {
		    /* enter critical section */
	        while(System.Threading.Interlocked.Decrement(ref LastErrorSema)!=0)
       	    {
		        // A nonzero result means another thread holds the lock, so the decrement is undone
		        // before retrying; without this the counter would drift below 0 and never reach 0
		        // again.
		        System.Threading.Interlocked.Increment(ref LastErrorSema);
		        // Sleep(0) gives up the rest of the time slice to other ready threads, and the
		        // loop then tries again without limit.
		        System.Threading.Thread.Sleep(0);
	        }//while

	        // Both values are copied inside the lock so the message and number always come from
	        // the same DeclareVar call.
	        DnErrMsg = LastErrorMsg;
	        DNJFT_RETURN_VALUE ret = LastErrorNr;

	        /* leave critical section */
        System.Threading.Interlocked.Increment(ref LastErrorSema);
	        return ret;
    	} // DnJft_GetLastError

	    /// <summary>
	    /// Declares DnVarDef.VarName under DnVarDef.AliasName and records the result as the last
	    /// error, number and message inside one lock. Returns the number.
	    /// </summary>
	    public DNJFT_RETURN_VALUE DnJft_DeclareVar(DNJFT_VAR_DEF DnVarDef)
	    {
		    // The native int is cast without checking, so a code outside the enum is kept as its
		    // plain number.
		    DNJFT_RETURN_VALUE ret = (DNJFT_RETURN_VALUE)DnJft_DeclareVarInt(DnVarDef.AliasName, DnVarDef.VarName);

		    /* enter critical section */
	        while(System.Threading.Interlocked.Decrement(ref LastErrorSema)!=0)
       	    {
		        System.Threading.Interlocked.Increment(ref LastErrorSema);
		        System.Threading.Thread.Sleep(0);
	        }//while

	        LastErrorNr = ret;
	        // For example a native 13 gives "DNJFT_INVALID_VAR_VALUE", while an undefined code
	        // such as 9999 gives just "9999".
	        LastErrorMsg = (ret == DNJFT_RETURN_VALUE.DNJFT_FUNCTION_PASSED) ? "No error" : ret.ToString();

	        /* leave critical section */
        System.Threading.Interlocked.Increment(ref LastErrorSema);
	        return ret;
	    } // DnJft_DeclareVar

	    /* Dispose(bool disposing) executes in two distinct scenarios.
	     * If disposing equals true, the method has been called directly
	     * or indirectly by a user's code. Managed and unmanaged resources
	     * can be disposed.
	     * If disposing equals false, the method has been called by the
	     * runtime from inside the finalizer and you should not reference
	     * other objects. Only unmanaged resources can be disposed. */
	    protected virtual unsafe void Dispose(bool disposing)
	    {
		    // Both branches free the same block; the split only follows the standard dispose
		    // pattern.
		    if( disposing )
		    {
			    if(mBase != null)
			    {
				    /* Delete native */
				    System.Runtime.InteropServices.NativeMemory.Free(mBase);
				    // Nulling the pointer makes a later Dispose, DeleteBase or DeleteBaseOnFinalize a
				    // no-op instead of a second delete.
				    mBase = null;
			    }
		    } // if
		    else
		    {
			    // Reached from the finalizer when Dispose was never called.
			    DeleteBaseOnFinalize();
		    } /* else */
	    } // Dispose

	    /// <summary>
	    /// SuppressFinalize stops the finalizer from running later; a second Dispose finds mBase
	    /// null and frees nothing.
	    /// </summary>
	    public void Dispose()
	    {
            Dispose(true);
            System.GC.SuppressFinalize(this);
	    }

	    /// <summary>
	    /// Frees the block only if Dispose did not already do so.
	    /// </summary>
	    ~DnJftCls()
	    {
		    Dispose(false);
	    } // ~DnJftCls
    } // DnJftCls

    /// <summary>
    /// Holds a native data buffer that only grows, a try-once lock and a last-error message; mBase
    /// is stored here but this class neither allocates nor frees it.
    /// </summary>
    public class DnUProcApiCls : IDisposable
    {
            /// <summary>
            /// Set to 0 by the constructor.
            /// </summary>
            int mDnUProcHandle;
            /// <summary>
            /// Counter for ObtainLock and ReleaseLock; 1 means free and 0 means held.
            /// </summary>
            int mDnUProcSema;
          
	        /// <summary>
	        /// Separate spin-lock counter guarding mLastErrorMsg and mLastErrorNr, so error reads
	        /// never wait on the try-once lock.
	        /// </summary>
	        int mLastErrorSema;
	        string mLastErrorMsg;
            DNJFT_UPROCAPI_RETURN_VALUE mLastErrorNr;

            /// <summary>
            /// Null with size 0 until CheckDataBuffer first needs memory; freed by Dispose or the
            /// finalizer.
            /// </summary>
            unsafe byte* mDataBuf;
            uint mDataBufSize;

            /// <summary>
            /// Null after construction; neither Dispose path touches it.
            /// </summary>
            unsafe DnJftBase* mBase; /* DnJft api class (parent class) */

            /// <summary>
            /// Spins until the counter passed by ref is taken, the same way as the inline loops; it
            /// must be paired with DnUProcApiLeaveCriticalSection on the same counter.
            /// </summary>
            void DnUProcApiEnterCriticalSection(ref int Sema)
            {
                /* enter critical section */
                while(System.Threading.Interlocked.Decrement(ref Sema)!=0)
                {
                    System.Threading.Interlocked.Increment(ref Sema);
                    System.Threading.Thread.Sleep(0);
                }//while
            } // DnUProcApiEnterCriticalSection

            /// <summary>
            /// Gives back a lock taken by DnUProcApiEnterCriticalSection; calling it without
            /// holding the lock raises the counter above 1.
            /// </summary>
            void DnUProcApiLeaveCriticalSection(ref int Sema)
            {
                System.Threading.Interlocked.Increment(ref Sema);
            } // DnUProcApiLeaveCriticalSection

	        /// <summary>
	        /// Makes one attempt and returns CLASS_LOCKED at once if another caller holds the lock,
	        /// instead of waiting.
	        /// </summary>
	        DNJFT_UPROCAPI_RETURN_VALUE ObtainLock()
	        {
		        if(System.Threading.Interlocked.Decrement(ref mDnUProcSema)!=0)
                {  
			        // Undoing the decrement returns the counter to its previous value so the
			        // holder can still release it to 1.
			        System.Threading.Interlocked.Increment(ref mDnUProcSema);
			        return(DNJFT_UPROCAPI_RETURN_VALUE.DNJFT_UPROC_CLASS_LOCKED);
		        } // if
		        return(DNJFT_UPROCAPI_RETURN_VALUE.DNJFT_UPROC_OK);
    	    } // ObtainLock


	        /// <summary>
	        /// Call only after ObtainLock returned OK; an extra release leaves the counter at 2,
	        /// and every later ObtainLock then fails because its decrement gives 1.
	        /// </summary>
	        void ReleaseLock()
	        {
		        System.Threading.Interlocked.Increment(ref mDnUProcSema);
		    return;
	        }

	        /// <summary>
	        /// Makes sure the buffer holds at least Length bytes, growing it with 50% headroom; it
	        /// returns 0 when the buffer is big enough and 1 when the new block is null.
	        /// </summary>
	        unsafe int CheckDataBuffer(uint Length)
	        {
		        if(mDataBufSize < Length)
		        {
			        // For example, Length 100 gives 100 + 50 = 150 and Length 101 gives 101 + 50 =
			        // 151, so small further growth needs no new allocation.
			        uint NewSize = Length + (Length >> 1);
			        // Realloc keeps the old contents up to the old size and, when mDataBuf is
			        // still null, allocates a new block.
			        byte* NewBuf = (byte*)System.Runtime.InteropServices.NativeMemory.Realloc(mDataBuf,NewSize);

			        // On this path mDataBuf and mDataBufSize stay as they were, so the old buffer
			        // is still usable and still owned.
			        if(NewBuf == null)                                  
				        return(1);
     	
			        mDataBuf = NewBuf;
            		
			        // A request of 0, or of no more than the current size, skips the whole branch
			        // and leaves the buffer unchanged.
			        mDataBufSize = NewSize;
		        }

		        return(0);
		    } // CheckDataBuffer
            

        /// <summary>
        /// Sets both lock counters to 1 (free) and starts with no buffer, no parent block and a
        /// success error state.
        /// </summary>
        public unsafe DnUProcApiCls()
	    {
		    mDnUProcHandle=0;
	        mDnUProcSema=1;
	        mLastErrorSema=1;
		    mLastErrorMsg="No error";
		    mLastErrorNr=DNJFT_UPROCAPI_RETURN_VALUE.DNJFT_UPROC_OK;
		    mDataBuf=null;
		    mDataBufSize=0;
		    mBase=null;

		    return;
        }

	    /// <summary>
	    /// Frees the buffer and resets the size to 0, so a later CheckDataBuffer allocates from
	    /// scratch.
	    /// </summary>
	    private unsafe void FreeDataBuf() 
     	{
	    if(mDataBuf!=null)
		    {
			    System.Runtime.InteropServices.NativeMemory.Free(mDataBuf);
			    mDataBuf=null;
		    }
   		    mDataBufSize=0;
     
			return;
        }

	    /// <summary>
	    /// Same body as FreeDataBuf; this is the variant the finalizer path calls.
	    /// </summary>
	    private unsafe void FreeDataBufOnFinalize()
	    {
		    if(mDataBuf!=null)
		    {
			    System.Runtime.InteropServices.NativeMemory.Free(mDataBuf);
			    mDataBuf=null;
		    }
   		    mDataBufSize=0;
		     
		    return;
	
	    }/* FreeDataBufOnFinalize */


	    /// <summary>
	    /// Copies only the last message under the error lock and always returns OK; the stored
	    /// number is not returned.
	    /// </summary>
	    public DNJFT_UPROCAPI_RETURN_VALUE DnUProcApi_GetErrorMessage(ref string DnErrorMessage)
 	    {
           
		    /* enter critical section */
            while (System.Threading.Interlocked.Decrement(ref mLastErrorSema) != 0)
            {
                System.Threading.Interlocked.Increment(ref mLastErrorSema);
                System.Threading.Thread.Sleep(0);
            }//while

            DnErrorMessage = mLastErrorMsg;

		    /* leave critical section */
            System.Threading.Interlocked.Increment(ref mLastErrorSema);

		    return(DNJFT_UPROCAPI_RETURN_VALUE.DNJFT_UPROC_OK);
	    } // DnUProcApi_GetErrorMessage
	
	    /* Dispose(bool disposing) executes in two distinct scenarios.
	     * If disposing equals true, the method has been called directly
	     * or indirectly by a user's code. Managed and unmanaged resources
	     * can be disposed.
	     * If disposing equals false, the method has been called by the
	     * runtime from inside the finalizer and you should not reference
	     * other objects. Only unmanaged resources can be disposed. */
        protected virtual unsafe void Dispose(bool disposing)
        {
	        // Both branches free the data buffer and reset its size; mBase is left alone.
	        if( disposing )
	        {
		        if(mDataBuf != null)
		        {
			        System.Runtime.InteropServices.NativeMemory.Free(mDataBuf);
			        mDataBuf = null;
		        }
		        mDataBufSize = 0;
	        } // if
	        else
	        {
		        // Reached from the finalizer when Dispose was never called.
		        FreeDataBufOnFinalize();
	        } /* else */
	    } // Dispose

	    /// <summary>
	    /// After this the finalizer no longer runs; a second call finds mDataBuf null and frees
	    /// nothing.
	    /// </summary>
	    public void Dispose()
	    {
		    Dispose( true );
		    System.GC.SuppressFinalize(this);
	    } // Dispose

	    /// <summary>
	    /// Frees the buffer only if Dispose did not already do so.
	    /// </summary>
	    ~DnUProcApiCls()
	    {
		    Dispose(false);
	    } // ~DnUProcApiCls
    } // DnUProcApiCls
}//namespace
