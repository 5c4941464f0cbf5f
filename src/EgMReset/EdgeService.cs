/*
 * Runs the maintenance reset service on the Edge runtime as one shared instance. Startup
 * initialises the API, registers typed tags, loads settings from tags and starts a live counter.
 * MsgHandler receives runtime messages that start, pause or stop the service or request a reset.
 * MntTagCls objects keep a local typed copy of each tag and write every assignment through to the
 * runtime, so EGAPI must exist before any of them is assigned. InitState, guarded by InitLock,
 * lets a start message that arrives during Startup wait until setup ends, and resets are handed to
 * Reset, which launches an external program.
 */
using RTedge;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using static RTedge.EGDEFINE;

// ************************************************
namespace EgMReset
{
    public class EdgeService
    {
        /// <summary>
        /// The sole instance, built when the class is first used; MntTagCls's setter reaches it to
        /// write tags, and GetInstance hands it out.
        /// </summary>
        private static EdgeService service = new EdgeService();
        private MainWindow _Main;

        /// <summary>
        /// Created in Startup; every tag read, write and create in this class goes through it.
        /// </summary>
        public edge_API EGAPI;
        public ServiceLiveIndicatorTimer ServiceIndLiveTimer;

        /// <summary>
        /// Filled from the runtime in Startup; while it stays empty, tag names use DefServiceName
        /// instead.
        /// </summary>
        public string ServiceRealName = "";
        public string DefServiceName = "EgMReset";

        /*初期化ステータス(0:Idle 1:init 2:InitRun 3:InitEnd)*/
        public byte InitState;
        /// <summary>
        /// Serialises the init-state check at the end of Startup against start messages handled in
        /// MsgHandler.
        /// </summary>
        private object InitLock = new object();

        /// <summary>
        /// StartService sets this indicator and PauseService clears it; fnResetOn ignores requests
        /// while it is false.
        /// </summary>
        public MntTagCls ServiceIndRun;
        public MntTagCls ServiceIndStatus;
        /// <summary>
        /// Kept equal to "ErrorID is non-zero", both by SetErrorID and by every live-timer tick.
        /// </summary>
        public MntTagCls ServiceIndError;
        /// <summary>
        /// Counter raised by one on each ServiceLiveIndicatorTimer tick.
        /// </summary>
        public MntTagCls ServiceIndLive;

        public MntTagCls AutoRun;
        public MntTagCls Error;
        public MntTagCls ErrorID;

        /// <summary>
        /// Mode and Reset_ScriptPath are loaded from their tags by GetProperty and passed on to
        /// Reset.Execute.
        /// </summary>
        public MntTagCls Mode;
        public MntTagCls Reset_ScriptPath;

        private Reset reset;

        /// <summary>
        /// Local mirror of one runtime tag: Type fixes the boxed type the value must have, and each
        /// assignment is both cached and written to the runtime tag named TagName.
        /// </summary>
        public class MntTagCls
        {
            public egTagDataType Type;
            public String TagName = "";
            private object _Value = new object();
            /// <summary>
            /// Reading returns only the cached value; nothing is read back from the runtime here.
            /// </summary>
            public object Value
            {
                get { return _Value; }
                set
                {
                    // Each cast is an unboxing cast, so the assigned object must already be boxed
                    // as exactly that type: assigning an int to a DATA_TYPE_UINT tag throws
                    // InvalidCastException instead of converting. Types not listed here are
                    // neither stored nor written.
                    switch (Type)
                    {
                        case egTagDataType.DATA_TYPE_UINT:
                            _Value = (UInt32)value;
                            service.EGAPI.EgTagWrite(TagName, _Value);
                            break;
                        case egTagDataType.DATA_TYPE_ULONG:
                            _Value = (UInt64)value;
                            service.EGAPI.EgTagWrite(TagName, _Value);
                            break;
                        case egTagDataType.DATA_TYPE_FLOAT:
                            _Value = (float)value;
                            service.EGAPI.EgTagWrite(TagName, _Value);
                            break;
                        case egTagDataType.DATA_TYPE_BOOL:
                            _Value = (Boolean)value;
                            service.EGAPI.EgTagWrite(TagName, _Value);
                            break;
                        case egTagDataType.DATA_TYPE_SBYTE:
                            _Value = (sbyte)value;
                            service.EGAPI.EgTagWrite(TagName, _Value);
                            break;
                        case egTagDataType.DATA_TYPE_BYTE:
                            _Value = (byte)value;
                            service.EGAPI.EgTagWrite(TagName, _Value);
                            break;
                        case egTagDataType.DATA_TYPE_SHORT:
                            _Value = (Int16)value;
                            service.EGAPI.EgTagWrite(TagName, _Value);
                            break;
                        case egTagDataType.DATA_TYPE_USHORT:
                            _Value = (UInt16)value;
                            service.EGAPI.EgTagWrite(TagName, _Value);
                            break;
                        case egTagDataType.DATA_TYPE_INT:
                            _Value = (Int32)value;
                            service.EGAPI.EgTagWrite(TagName, _Value);
                            break;
                        case egTagDataType.DATA_TYPE_LONG:
                            _Value = (Int64)value;
                            service.EGAPI.EgTagWrite(TagName, _Value);
                            break;
                        case egTagDataType.DATA_TYPE_DBL:
                            _Value = (double)value;
                            service.EGAPI.EgTagWrite(TagName, _Value);
                            break;
                        case egTagDataType.DATA_TYPE_STR:
                            _Value = (String)value;
                            service.EGAPI.EgTagWrite(TagName, _Value);
                            break;
                        default:
                            break;
                    }
                }
            }
            /// <summary>
            /// Makes no runtime call; the value starts as the type's zero, so getters can cast it
            /// before any read or write.
            /// </summary>
            public MntTagCls(String _name, egTagDataType _Type)
            {
                this.TagName = _name;
                this.Type = _Type;

                InitValue();
            }

            private void InitValue()
            {
                switch (Type)
                {
                    case egTagDataType.DATA_TYPE_UINT:
                        _Value = (UInt32)0;
                        break;
                    case egTagDataType.DATA_TYPE_ULONG:
                        _Value = (UInt64)0;
                        break;
                    case egTagDataType.DATA_TYPE_FLOAT:
                        _Value = (float)0;
                        break;
                    case egTagDataType.DATA_TYPE_BOOL:
                        _Value = false;
                        break;
                    case egTagDataType.DATA_TYPE_SBYTE:
                        _Value = (sbyte)0;
                        break;
                    case egTagDataType.DATA_TYPE_BYTE:
                        _Value = (byte)0;
                        break;
                    case egTagDataType.DATA_TYPE_SHORT:
                        _Value = (Int16)0;
                        break;
                    case egTagDataType.DATA_TYPE_USHORT:
                        _Value = (UInt16)0;
                        break;
                    case egTagDataType.DATA_TYPE_INT:
                        _Value = (Int32)0;
                        break;
                    case egTagDataType.DATA_TYPE_LONG:
                        _Value = (Int64)0;
                        break;
                    case egTagDataType.DATA_TYPE_DBL:
                        _Value = (double)0;
                        break;
                    case egTagDataType.DATA_TYPE_STR:
                        // Strings start empty rather than null, so callers such as Startup can
                        // take the length before any read.
                        _Value = "";
                        break;
                    default:
                        break;
                }
            }
        }


        /// <summary>
        /// Private, so GetInstance is the only way to reach the shared instance.
        /// </summary>
        private EdgeService()
        {

        }
        public static EdgeService GetInstance()
        {
            return service;
        }

        /// <summary>
        /// Returns 0 on success and also when the configured script file is missing; returns -1
        /// when EgInit fails or an exception is thrown. The order matters: tag names need
        /// ServiceRealName, the timer constructor writes the Live tag so the tags must exist first,
        /// and the script path can only be checked after GetProperty has loaded it.
        /// </summary>
        public int Startup(MainWindow Main)
        {
            try
            {
                // Marks init as running, so start messages that arrive meanwhile are only recorded
                // by MsgHandler.
                this.SetInitStatus(CDefine.INIT_STS_INIT);

                this._Main = Main;

                EGAPI = new edge_API();

                // edge_API_EGCONFIG.MessageHandlerのセット
                edge_API.EDGECONFIG ConfValue = EGAPI.EDGE_CONFIG_DEFAULT;
                // Routes runtime messages to MsgHandler once EgInit accepts this configuration.
                ConfValue.mInstMessFunc = MsgHandler;

                // EgInit実行
                int lRet = EGAPI.EgInit(ConfValue);
                // Zero counts as success; any other result is logged and Startup returns -1 with
                // the state still at init.
                if (lRet == 0)
                {
                    // RedgeからサービスリアルネームをFTCを取得する
                    if (EGAPI.EGFW.ServiceRealName != null)
                    {
                        this.ServiceRealName = EGAPI.EGFW.ServiceRealName;
                    }
                    this.reset = new Reset();

                    // タグの登録
                    this.CreateMntTag();

                    this.ServiceIndLiveTimer = new ServiceLiveIndicatorTimer(this, 1000);
                    this.SetErrorID(CDefine.SUCCESS);
                    this.CreateIndicater();

                    // プロパティ設定の読み込み
                    GetProperty();

                    // An empty path skips the check. A path that does not exist leaves InitState
                    // at init and the live timer stopped, so reset and trigger messages are
                    // dropped afterwards, because MsgHandler requires init end.
                    if (((string)Reset_ScriptPath.Value).Length > 0)
                    {
                        if (File.Exists((string)Reset_ScriptPath.Value) == false)
                        {
                            PrintLog("ERR", "Failed to initialize. Script File does not exist. [" + ((string)Reset_ScriptPath.Value) + "]");
                            SetErrorID(CDefine.ERR_NOT_EXIST_PATH);
                            return (0);
                        }
                    }

                    // Started only after every setting has passed its check.
                    this.ServiceIndLiveTimer.RefleshStart();

                    // A start request received during initialisation (state 2) is honoured here,
                    // after setup, instead of inside MsgHandler. The lock keeps a start message
                    // from landing between the check and the final state.
                    lock (this.InitLock)
                    {
                        // State 2 means a start message arrived during init; the state is set to
                        // end first so StartService runs under the final state.
                        if (this.CheckInitRun() == true)
                        {
                            this.SetInitStatus(CDefine.INIT_STS_INITEND);
                            // サービスの開始を受け入れるように
                            this.StartService();
                        }
                        // Reached in both branches, so on this path init always ends here.
                        this.SetInitStatus(CDefine.INIT_STS_INITEND);
                    }
                }
                else
                {
                    PrintLog("ERR", "Failed to initialize. EgInit returned " + lRet.ToString());
                    return -1;
                }
                return 0;
            }
            catch (Exception e)
            {
                PrintLog("ERR", "FATAL ERROR : {0}", MethodBase.GetCurrentMethod().Name + " : " + e.Message);
                SetErrorID(CDefine.ERR_FATAL_ERROR);
                return -1;
            }
        }

        // サービス論理名を取得 無ければデフォルトを返す
        public string GetServiceName()
        {
            if (ServiceRealName.Length > 0)
            {
                return ServiceRealName;
            }
            return DefServiceName;
        }

        // サービスタグ名作成
        public string GetServiceTagName(string TagTailName)
        {
            // Example: with an empty real name, GetServiceTagName("Run") gives
            // SERVICE.EgMReset.Run.
            return (string.Format("SERVICE.{0}.{1}", GetServiceName(), TagTailName));
        }

        // Edgeシステムタグ名作成
        public string GetSystemTagName(string TagTailName)
        {
            return string.Format("EDGESYSTEM.{0}", TagTailName);
        }

        // タグ登録
        public void CreateMntTag()
        {
            // Creates only the local mirrors; runtime tags are created in CreateIndicater.
            // ServiceIndError and Error both map to SERVICE.<name>.Error, so writes through either
            // reach the same runtime tag.
            ServiceIndRun = new MntTagCls(GetServiceTagName("Run"), egTagDataType.DATA_TYPE_BOOL);
            ServiceIndStatus = new MntTagCls(GetServiceTagName("Status"), egTagDataType.DATA_TYPE_BYTE);
            ServiceIndError = new MntTagCls(GetServiceTagName("Error"), egTagDataType.DATA_TYPE_BOOL);
            ServiceIndLive = new MntTagCls(GetServiceTagName("Live"), egTagDataType.DATA_TYPE_UINT);
            AutoRun = new MntTagCls(GetServiceTagName("AutoRun"), egTagDataType.DATA_TYPE_BOOL);
            Error = new MntTagCls(GetServiceTagName("Error"), egTagDataType.DATA_TYPE_BOOL);
            ErrorID = new MntTagCls(GetServiceTagName("ErrorID"), egTagDataType.DATA_TYPE_UINT);

            Mode = new MntTagCls(GetServiceTagName("Mode"), egTagDataType.DATA_TYPE_BYTE);
            Reset_ScriptPath = new MntTagCls(GetServiceTagName("ScriptPath"), egTagDataType.DATA_TYPE_STR);
        }


        // 初期化状態
        public void SetInitStatus(byte sts)
        {
            // Receives the int constants from CDefine as byte; the compiler accepts this because
            // they are constants within byte range.
            this.InitState = sts;
        }

        // 初期化完了フラグチェック
        public bool CheckInitEnd()
        {
            if (this.InitState == CDefine.INIT_STS_INITEND)
            {
                return (true);
            }

            return (false);
        }

        // 初期化実行フラグチェック
        public bool CheckInitRun()
        {
            if (this.InitState == CDefine.INIT_STS_INITRUN)
            {
                return (true);
            }

            return (false);
        }


        // Edge起動時の処理
        public int StartService()
        {
            try
            {

                // Writing true reaches the runtime through the setter and lets fnResetOn act on
                // requests.
                this.ServiceIndRun.Value = true;
                return 0;
            }
            catch (Exception e)
            {
                PrintLog("ERR", "FATAL ERROR : {0}", MethodBase.GetCurrentMethod().Name + " : " + e.Message);
                return -1;
            }
        }

        public void SetErrorID(uint _ErrorID)
        {
            this.ErrorID.Value = _ErrorID;
            // SUCCESS clears the error indicator and any other code raises it. Example:
            // ERR_NOT_EXIST_PATH writes 33 to ErrorID and true to the Error tag.
            if (_ErrorID == CDefine.SUCCESS)
            {
                this.ServiceIndError.Value = false;
                return;
            }
            this.ServiceIndError.Value = true;
        }

        /// <summary>
        /// Edge用の各インジケーターを生成
        /// </summary>
        public int CreateIndicater()
        {
            // Return codes are ORed together, so a non-zero result shows that some create failed
            // but not which one; Startup does not look at it.
            int lRes = 0;

            // Sizes are 1 byte for the BYTE and BOOL tags and 4 for the UINT tag.
            lRes |= EGAPI.EgTagCreate(string.Format("SERVICE.{0}.Status", GetServiceName()), (UInt16)egTagDataType.DATA_TYPE_BYTE, 1, "", "service status");
            lRes |= EGAPI.EgTagCreate(string.Format("SERVICE.{0}.Error", GetServiceName()), (UInt16)egTagDataType.DATA_TYPE_BYTE, 1, "", "service status");
            lRes |= EGAPI.EgTagCreate(string.Format("SERVICE.{0}.ErrorID", GetServiceName()), (UInt16)egTagDataType.DATA_TYPE_UINT, 4, "", "service etc last Error ID");
            lRes |= EGAPI.EgTagCreate(string.Format("SERVICE.{0}.Run", GetServiceName()), (UInt16)egTagDataType.DATA_TYPE_BOOL, 1, "", "service runnning");
            // Sets both indicators back to the no-error state after the tags are created.
            this.ServiceIndError.Value = false;
            this.ErrorID.Value = CDefine.SUCCESS;

            return (lRes);
        }

        /// <summary>
        /// プロパティのFTCファイルから、各値を取得する
        /// </summary>
        public bool GetProperty()
        {
            // Ret starts true and is ANDed, so any read failure makes this return false.
            Boolean Ret = true;

            // Each default is given in the tag's own type. A failed read leaves the tag at its
            // previous value, because GetTagValueTagCls only assigns on success.
            Ret &= this.GetTagValueTagCls(ref this.Mode, (byte)0);
            Ret &= this.GetTagValueTagCls(ref this.Reset_ScriptPath, "");
            Ret &= this.GetTagValueTagCls(ref this.AutoRun, false);

            return Ret;
        }

        /// <summary>
        /// Sets target to defvalue first, then on success replaces it with the read value converted
        /// to the exact .NET type for Type, matching the unboxing casts in MntTagCls. Returns false
        /// when the read fails or throws; an out-of-range value, such as 300 for a BYTE tag, makes
        /// Convert.ToByte throw OverflowException, which is caught and gives false.
        /// </summary>
        public bool GetTagValue(String TagName, egTagDataType Type, object defvalue, ref object target)
        {
            try
            {
                target = defvalue;
                int lres = 0;
                string BufferStr = "";
                object BufferObj = new object();

                // Strings need the tag's declared size, so they go through fnTagReadString instead
                // of EgTagRead.
                if (Type == egTagDataType.DATA_TYPE_STR)
                {
                    if (fnTagReadString(TagName, ref BufferStr) == false)
                    {
                        return (false);
                    }
                }
                else
                {
                    lres = EGAPI.EgTagRead(TagName, ref BufferObj);
                    if (lres != 0)
                    {
                        return (false);
                    }
                }

                switch (Type)
                {
                    case egTagDataType.DATA_TYPE_BOOL:
                        target = (lres == 0) ? Convert.ToBoolean(BufferObj) : (bool)defvalue;
                        break;
                    case egTagDataType.DATA_TYPE_SBYTE:
                        target = (lres == 0) ? Convert.ToSByte(BufferObj) : (sbyte)defvalue;
                        break;
                    case egTagDataType.DATA_TYPE_BYTE:
                        target = (lres == 0) ? Convert.ToByte(BufferObj) : (byte)defvalue;
                        break;
                    case egTagDataType.DATA_TYPE_SHORT:
                        target = (lres == 0) ? Convert.ToInt16(BufferObj) : (short)defvalue;
                        break;
                    case egTagDataType.DATA_TYPE_USHORT:
                        target = (lres == 0) ? Convert.ToUInt16(BufferObj) : (ushort)defvalue;
                        break;
                    case egTagDataType.DATA_TYPE_INT:
                        target = (lres == 0) ? Convert.ToInt32(BufferObj) : (int)defvalue;
                        break;
                    case egTagDataType.DATA_TYPE_UINT:
                        target = (lres == 0) ? Convert.ToUInt32(BufferObj) : (uint)defvalue;
                        break;
                    case egTagDataType.DATA_TYPE_LONG:
                        target = (lres == 0) ? Convert.ToInt64(BufferObj) : (long)defvalue;
                        break;
                    case egTagDataType.DATA_TYPE_ULONG:
                        target = (lres == 0) ? Convert.ToUInt64(BufferObj) : (ulong)defvalue;
                        break;
                    case egTagDataType.DATA_TYPE_FLOAT:
                        target = (lres == 0) ? Convert.ToSingle(BufferObj) : (float)defvalue;
                        break;
                    case egTagDataType.DATA_TYPE_DBL:
                        target = (lres == 0) ? Convert.ToDouble(BufferObj) : (double)defvalue;
                        break;
                    case egTagDataType.DATA_TYPE_STR:
                        target = (lres == 0) ? BufferStr : "";
                        break;
                    default:
                        break;
                }

                // Logs each value read at debug level.
                if (Type == egTagDataType.DATA_TYPE_STR)
                {
                    PrintLog("DBG", String.Format("'{0}': {1}", TagName, BufferStr));
                }
                else
                {
                    PrintLog("DBG", String.Format("'{0}': {1}", TagName, BufferObj));
                }

                return true;
            }
            catch (Exception e)
            {
                PrintLog("ERR", "FATAL ERROR : {0}", MethodBase.GetCurrentMethod().Name + " : " + e.Message);
                return false;
            }
        }
        /// <summary>
        /// Assigning myTag.Value also writes the value back to the runtime tag through the setter.
        /// </summary>
        public bool GetTagValueTagCls(ref MntTagCls myTag, object defvalue)
        {
            try
            {
                object value = new object();

                bool ret = GetTagValue(myTag.TagName, myTag.Type, defvalue, ref value);
                if (ret == true)
                {
                    myTag.Value = value;
                }

                return ret;
            }
            catch (Exception e)
            {
                PrintLog("ERR", "FATAL ERROR : {0}", MethodBase.GetCurrentMethod().Name + " : " + e.Message);
                return false;
            }
        }
        /// <summary>
        /// Returns the tag's Address property as text, or an empty string when the property can't
        /// be read or an exception occurs.
        /// </summary>
        public String GetTagAddress(String TagName)
        {
            String RetStr = "";
            try
            {
                object BufferObj = new object();

                if (EGAPI.EgTagGetProperty(TagName, "Address", ref BufferObj) == 0)
                {
                    RetStr = BufferObj.ToString();
                }
                else
                {
                    return (RetStr);
                }

                return RetStr;
            }
            catch (Exception e)
            {
                PrintLog("ERR", "FATAL ERROR : {0}", MethodBase.GetCurrentMethod().Name + " : " + e.Message);
                return RetStr;
            }
        }

        /// <summary>
        /// On success entry receives the property value unboxed as IntPtr; a value boxed as any
        /// other type throws, which is reported as false.
        /// </summary>
        private bool GetTagEntry(String TagName, ref IntPtr entry)
        {
            try
            {
                object BufferObj = new object();

                if (EGAPI.EgTagGetProperty(TagName, "Entry", ref BufferObj) == 0)
                {
                    entry = (IntPtr)BufferObj;
                    return (true);
                }
                else
                {
                    PrintLog("DBG", String.Format("'{0}': Not Defined XML.", TagName));
                    return (false);
                }
            }
            catch (Exception e)
            {
                PrintLog("ERR", "FATAL ERROR : {0}", MethodBase.GetCurrentMethod().Name + " : " + e.Message);
                return (false);
            }
        }

        /// <summary>
        /// Reads the tag's Size property first and passes it as the length to EgTagReadString. Size
        /// must be boxed as ushort for the cast to work; otherwise the exception is caught and
        /// false returned. Returns true only when both calls return 0.
        /// </summary>
        private bool fnTagReadString(String TagName, ref String strValue)
        {
            try
            {
                Int32 lres = 0;
                object BufferObj = 0;


                lres = EGAPI.EgTagGetProperty(TagName, "Size", ref BufferObj);
                if (lres == 0)
                {
                    lres = EGAPI.EgTagReadString(TagName, ref strValue, (ushort)BufferObj);
                    if (lres == 0)
                    {
                        return (true);
                    }
                    else
                    {
                        PrintLog("ERR", String.Format("'{0}': TagReadString Error[{1}].", TagName, lres));

                    }
                }
                else
                {
                    // A Size property that can't be read is logged at debug level as not defined.
                    PrintLog("DBG", String.Format("'{0}': Not Defined XML.", TagName));
                }
                return (false);
            }
            catch (Exception eAll)
            {
                PrintLog("ERR", "FATAL ERROR : {0}", MethodBase.GetCurrentMethod().Name + " : " + eAll.Message);
                return (false);
            }
        }

        /********************************************************
                 * リセット実行機能
                 * ******************************************************/
        public void fnResetOn()
        {
            // Requests are dropped while the Run indicator is false, that is before a start
            // message or after a pause.
            if ((Boolean)this.ServiceIndRun.Value == false)
            {
                return;
            }

            // Mode is cached as a byte and widened to Int32 for Execute, which returns once the
            // process has been launched.
            reset.Execute((byte)Mode.Value, (string)Reset_ScriptPath.Value);
        }


        /// <summary>
        /// paramArray holds a UInt16 count followed by that many EGTAGTRIGINFO structures packed
        /// back to back; entry i starts at byte 2 + i * sz, so the third entry starts at 2 + 2 *
        /// sz. Every entry whose arrNo indexes tagTriggerList and whose var is 1 calls fnResetOn,
        /// so one message can start several resets.
        /// </summary>
        public void fnTagTriggerOn(Byte[] paramArray)
        {
            try
            {
                if (EGAPI.EGFW.tagTriggerList.Count < 1)
                {
                    // トリガータグが無いときは処理終了
                    return;
                }
                // BitConverter reads the count in the machine's byte order.
                UInt16 count = BitConverter.ToUInt16(paramArray, 0);
                if (count == 0)
                {
                    // タグ数が0のときは処理終了
                    return;
                }
                // A count above 100 ends processing before any entry is read.
                if (count > 100)
                {
                    return;
                }

                /*構造体のサイズを構築する*/
                int sz = Marshal.SizeOf(typeof(EGTAGTRIGINFO));

                EGTAGTRIGINFO[] InfoArray = new EGTAGTRIGINFO[count];
                for (int i = 0; i < count; i++)
                {
                    byte[] byteArray = new byte[sz];
                    // Array.Copy throws when paramArray is shorter than count entries; the catch
                    // logs it, and entries already handled stay handled.
                    Array.Copy(paramArray, (i * sz + 2), byteArray, 0, sz);
                    InfoArray[i] = ByteArrayToStructure<EGTAGTRIGINFO>(byteArray);

                    if (EGAPI.EGFW.tagTriggerList.Count > InfoArray[i].arrNo)
                    {
                        if (InfoArray[i].var == 1)
                        {
                            fnResetOn();
                        }

                    }
                }
            }
            catch (Exception e)
            {
                PrintLog("ERR", "FATAL ERROR : {0}", MethodBase.GetCurrentMethod().Name + " : " + e.Message);
            }
        }
        /// <summary>
        /// Pins the array so the garbage collector can't move it while PtrToStructure reads from
        /// its address, and frees the handle in finally even if the read throws; bytes must be at
        /// least the structure's size.
        /// </summary>
        public static T ByteArrayToStructure<T>(byte[] bytes) where T : struct
        {
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>
        /// Edgeから指令が来たときに起動するラベル
        /// </summary>

        public int MsgHandler(string senderName, int messNo, byte[] paramArray)
        {
            try
            {
                // Returns 0 for the handled numbers (101 to 104, 250 and EM_MAINTE_RESET) and -1
                // for any other number or when a handler throws; 104 is accepted but does nothing.
                switch (messNo)
                {
                    /***************************************
                     * サービス開始
                     **************************************/
                    case 102:
                        // Same lock as the end of Startup: once init has ended the service starts
                        // at once, otherwise state 2 is recorded and Startup starts the service
                        // when init finishes.
                        lock (this.InitLock)
                        {
                            // サービスの開始を受け入れる
                            if (this.CheckInitEnd() == true)
                            {
                                this.StartService();
                            }
                            else
                            {
                                this.SetInitStatus(CDefine.INIT_STS_INITRUN);
                            }
                        }
                        break;
                    /***************************************
                     * サービス終了
                     **************************************/
                    case 101:
                        // サービス終了
                        this.Cleanup();
                        break;
                    /***************************************
                     * サービス一時停止
                     **************************************/
                    case 103:
                        // サービスを一時停止
                        this.PauseService();
                        break;
                    case 104:
                        break;
                    /***************************************
                     * フルリセット指令
                     **************************************/
                    case CDefine.EM_MAINTE_RESET:
                        // Reset commands that arrive before init end are dropped, not queued.
                        if (this.CheckInitEnd() == false)
                        {
                            break;
                        }

                        // フルリセット開始
                        fnResetOn();
                        break;
                    /***************************************
                    * タグトリガー通知
                    **************************************/
                    case 250:    // タグトリガー処理
                        // Trigger messages are handled the same way and dropped until init ends.
                        if (this.CheckInitEnd() == false)
                        {
                            break;
                        }

                        // リセット開始
                        fnTagTriggerOn(paramArray);
                        break;
                    default:
                        return -1;
                }

                return 0;
            }
            catch (Exception e)
            {
                PrintLog("ERR", "FATAL ERROR : {0}", MethodBase.GetCurrentMethod().Name + " : " + e.Message);
                return -1;
            }

        }

        /// <summary>
        /// Clearing Run makes fnResetOn ignore requests until the next start message.
        /// </summary>
        public int PauseService()
        {
            try
            {
                this.ServiceIndRun.Value = false;
                return 0;
            }
            catch (Exception e)
            {
                this.PrintLog("ERR", "FATAL ERROR : {0}", MethodBase.GetCurrentMethod().Name + " : " + e.Message);
                return -1;
            }
        }

        // 終了
        public void EdgeFinalize()
        {
            // Stopping the timer first stops ticks from writing tags after the API is finalised;
            // RefleshStop also keeps a tick that is running from restarting the timer.
            this.ServiceIndLiveTimer.RefleshStop();

            EGAPI.EgFinalize();
        }
        public int Cleanup()
        {
            EdgeFinalize();
            // Asks this process's main window to close once the API has been finalised.
            System.Diagnostics.Process.GetCurrentProcess().CloseMainWindow();

            return (0);
        }

        // ログ出力
        public void PrintLog(string stMode, string stFormatMess, params string[] args)
        {
            // EDGEは、ログ出力関数に渡す書式付き文字列をprintf形式を使用する。
            // ログ出力する文字列が"%"などを含んでいた場合は、事前に"%"を"%%"に置換する必要がある。
            String stFormatMess_mod = stFormatMess.Replace("%", "%%");

            // ログ出力
            try
            {
                // Any exception from the logger is swallowed, so a logging failure never reaches
                // the caller.
                RTedge.edge_FW._PrintSysLog(GetServiceName(), stMode, stFormatMess_mod, args);
            }
            catch
            {
            }
        }

    }
}
