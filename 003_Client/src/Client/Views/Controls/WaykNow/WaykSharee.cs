/*
 * Wraps a native remote-desktop viewer session: it creates the native sharee, relays its callbacks
 * as plain .NET events, and forwards input, chat, command, file and display requests to it. The
 * order of calls is: construct with settings, attach a renderer, Initialize, Connect, Start, and
 * finally Close and Uninitialize. Graphics updates are decoded straight into the renderer's
 * unmanaged buffer, and the dirty rectangle is then posted through ThreadManager to the renderer.
 * Chat, exec, file-transfer and clipboard objects are captured only when the native side reports
 * that the matching channel has opened, and their callbacks are wired at that moment.
 * Authentication answers are built from the settings when the native side starts authentication.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.NativeSessions;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Renderers;
using Daldevel.Utils;
using Daldevel.Wayk.Net;
using Daldevel.Wayk.Native;
using Gdk;

namespace Client.Views.Controls.WaykNow
{
    /// <summary>
    /// Holds one viewer session. Most public methods dereference native objects that are assigned
    /// in Initialize or on channel open, so calling them before that throws NullReferenceException.
    /// </summary>
    public class WaykSharee
    {
        /// <summary>
        /// The delegate types below give the public events their shapes. Most of them drop the
        /// native sender argument and pass on only the payload.
        /// </summary>
        public delegate void OnAccessControlEnabledHandler();

        public delegate void OnAccessControlFailedHandler(string reason);

        public delegate void OnAccessControlStateChangedHandler(WaykAccessControl control, bool enabled);

        public delegate void OnFileTransferAbortedHandler(ushort id);

        public delegate void OnFileTransferCancelledHandler(ushort id);

        public delegate void OnFileTransferFinishedHandler(ushort id);

        public delegate void OnFileTransferResumedHandler(ushort id);

        public delegate void OnFileTransferSuspendedHandler(ushort id);

        public delegate void OnFileTransferUpdatedHandler(NowFileTransferSession session);

        /// <summary>
        /// Native session objects. Initialize fills the sharee and the sub-objects it exposes. The
        /// channel fields (chat, exec, file transfer, clipboard) stay null until
        /// WaykSharee_OnChannelOpen sees that channel.
        /// </summary>
        private readonly NowInvitation nowInvitation;
        private NowAccess nowAccess;
        private NowApp nowApp;
        private NowAuth nowAuth;
        private NowCapabilities nowCapabilities;
        private NowChatChannel nowChat;
        private NowCodec nowCodec;
        private NowExecChannel nowExec;
        private NowFileTransferChannel nowFileTransfer;
        private NowClipboardChannel nowClipboard;
        private NowInput nowInput;
        private NowKeyboard nowKeyboard;
        private NowLicense nowLicense;
        private NowPfp nowPfp;
        private NowSettings nowSettings;
        private NowSharee nowSharee;
        private NowSurfaceManager nowSurfaceManager;

        public delegate bool OnInfoAssociatedHandler(string msg, int flags);

        public delegate void OnMouseCursorHandler(nint cursor);

        public delegate void OnNameChangedHandler(string friendlyname);

        public delegate void OnOutputtedHandler(nint session, string output);

        public delegate bool OnShareeTerminatedHandler(bool passive, string msg);

        public delegate string OnSyncedHandler();

        public delegate void OnTextedHandler(string msg, uint timestamp);

        /// <summary>
        /// Public events are raised from the native callbacks. A null handler is skipped, and
        /// return-value events then yield null or false.
        /// </summary>
        public event OnAccessControlEnabledHandler OnAccessControlEnabled;

        public event OnAccessControlFailedHandler OnAccessControlFailed;

        public event OnAccessControlStateChangedHandler OnAccessControlStateChanged;

        public event OnFileTransferAbortedHandler OnFileTransferAborted;

        public event OnFileTransferCancelledHandler OnFileTransferCancelled;

        public event OnFileTransferFinishedHandler OnFileTransferFinished;

        public event OnFileTransferResumedHandler OnFileTransferResumed;

        public event OnFileTransferSuspendedHandler OnFileTransferSuspended;

        public event OnFileTransferUpdatedHandler OnFileTransferUpdated;

        public event OnInfoAssociatedHandler OnInfoAssociated;

        public event OnMouseCursorHandler OnMouseCursor;

        public event OnNameChangedHandler OnNameChanged;

        public event OnOutputtedHandler OnOutputted;

        public event OnShareeTerminatedHandler OnShareeTerminated;

        public event OnSyncedHandler OnSynced;

        public event OnTextedHandler OnTexted;

        /// <summary>
        /// Read by Initialize, Connect and WaykSharee_OnAuthBegin, so changes made after those
        /// calls do not reach the native session.
        /// </summary>
        public WaykShareeSettings Settings;

        /// <summary>
        /// Both dimensions read 0 until Initialize has created the sharee.
        /// </summary>
        public uint SurfaceWidth => nowSharee?.SurfaceWidth ?? 0;

        public uint SurfaceHeight => nowSharee?.SurfaceHeight ?? 0;

        public IRenderer Renderer { get; set; }

        /// <summary>
        /// Initialize subscribes OnRegionUpdated here. NowSharee_OnGraphicsUpdate raises it on the
        /// thread that ThreadManager.Invoke chooses.
        /// </summary>
        public RegionUpdated RegionUpdated;

        public WaykSharee(WaykShareeSettings settings)
        {
            Settings = settings;
        }

        /// <summary>
        /// Must run after every field it touches is assigned. Initialize calls it last, inside the
        /// try, for that reason.
        /// </summary>
        private void SetCallbacks()
        {
            nowSharee.OnGraphicsUpdate += NowSharee_OnGraphicsUpdate;
            nowSharee.OnAssociateInfo += WaykSharee_OnAssociateInfo;
            nowSharee.OnChannelOpen += WaykSharee_OnChannelOpen;
            nowSharee.OnTerminated += WaykSharee_OnTerminated;
            nowInput.OnMouseCursor += WaykSharee_OnMouseCursor;
            nowAuth.OnAuthBegin += WaykSharee_OnAuthBegin;
            nowAccess.NowAccessOnStateChange += WaykSharee_AccessControlOnStateChange;
            nowAccess.NowAccessOnEnable += WaykSharee_AccessControlOnEnable;
            nowAccess.NowAccessOnFailure += WaykSharee_AccessControlOnFailure;
        }

        private void SetChatCallbacks()
        {
            nowChat.OnNameChange += NowChat_OnNameChange;
            nowChat.OnSync += NowChat_OnSync;
            nowChat.OnText += NowChat_OnText;
        }

        private void SetExecCallbacks()
        {
            nowExec.OnOutput += WaykSharee_OnExecOutput;
        }

        /// <summary>
        /// Runs each time a file-transfer channel opens, and attaches handlers to that channel
        /// instance.
        /// </summary>
        private void SetFileTransferCallbacks()
        {
            nowFileTransfer.OnSuspend += WaykSharee_FileTransferOnSuspend;
            nowFileTransfer.OnResume += WaykSharee_FileTransferOnResume;

            // A retry is raised as OnFileTransferResumed, so listeners cannot tell a retry apart
            // from a resume.
            nowFileTransfer.OnRetry += WaykSharee_FileTransferOnRetry;

            nowFileTransfer.OnAbort += WaykSharee_FileTransferOnAbort;
            nowFileTransfer.OnCancel += WaykSharee_FileTransferOnCancel;
            nowFileTransfer.OnFinish += WaykSharee_FileTransferOnFinish;
            nowFileTransfer.OnUpdate += WaykSharee_FileTransferOnUpdate;
        }

        private void NowChat_OnText(NowChatChannel nowchat, string msg, uint timestamp)
        {
            OnTexted?.Invoke(msg, timestamp);
        }

        /// <summary>
        /// The chat channel takes its sync string from the OnSynced listener. With no listener it
        /// gets null.
        /// </summary>
        private string NowChat_OnSync(NowChatChannel nowchat)
        {
            return OnSynced?.Invoke();
        }

        private void NowChat_OnNameChange(NowChatChannel nowchat, string friendlyname)
        {
            OnNameChanged?.Invoke(friendlyname);
        }

        private void WaykSharee_OnExecOutput(nint session, string output)
        {
            OnOutputted?.Invoke(session, output);
        }

        private void WaykSharee_FileTransferOnUpdate(NowFileTransferChannel sender, NowFileTransferSession session)
        {
            OnFileTransferUpdated?.Invoke(session);
        }

        /// <summary>
        /// File-transfer outcomes reach listeners only as the session's ushort ID. Only
        /// OnFileTransferUpdated passes the whole session object.
        /// </summary>
        private void WaykSharee_FileTransferOnFinish(NowFileTransferChannel sender, NowFileTransferSession session)
        {
            OnFileTransferFinished?.Invoke(session.ID);
        }

        private void WaykSharee_FileTransferOnCancel(NowFileTransferChannel sender, NowFileTransferSession session)
        {
            OnFileTransferCancelled?.Invoke(session.ID);
        }

        private void WaykSharee_FileTransferOnAbort(NowFileTransferChannel sender, NowFileTransferSession session)
        {
            OnFileTransferAborted?.Invoke(session.ID);
        }

        private void WaykSharee_FileTransferOnRetry(NowFileTransferChannel sender, NowFileTransferSession session)
        {
            OnFileTransferResumed?.Invoke(session.ID);
        }

        private void WaykSharee_FileTransferOnResume(NowFileTransferChannel sender, NowFileTransferSession session)
        {
            OnFileTransferResumed?.Invoke(session.ID);
        }

        private void WaykSharee_FileTransferOnSuspend(NowFileTransferChannel sender, NowFileTransferSession session)
        {
            OnFileTransferSuspended?.Invoke(session.ID);
        }


        private void WaykSharee_AccessControlOnFailure(NowAccess nowaccess, WaykAccessControl control, ushort reason)
        {
            // The reason text comes from the nowAccess field rather than the callback's nowaccess
            // argument. If the field is null, listeners receive null.
            OnAccessControlFailed?.Invoke(nowAccess?.GetReasonText(control, reason));
        }

        private void WaykSharee_AccessControlOnEnable(NowAccess nowaccess, WaykAccessControl control, ushort onfailurereason)
        {
            OnAccessControlEnabled?.Invoke();
        }

        private void WaykSharee_AccessControlOnStateChange(NowAccess nowaccess, WaykAccessControl control, bool enabled)
        {
            OnAccessControlStateChanged?.Invoke(control, enabled);
        }

        /// <summary>
        /// Answers the native request to start authentication. Returning true means credentials
        /// were set; returning false declines. Settings.AuthType is cast to byte before it becomes
        /// NowAuthType, so only its low 8 bits count. For example, 258 &amp; 0xFF = 2 selects the
        /// same case as 2.
        /// </summary>
        private bool WaykSharee_OnAuthBegin(NowAuth auth)
        {
            var type = (byte)Settings.AuthType;
            switch ((NowAuthType)type)
            {
                case NowAuthType.PfpOnly:
                case NowAuthType.Password:
                case NowAuthType.PfpAndPassword:
                    // Both password variants and PfpOnly set only the password before Init. The
                    // username is left untouched.
                    nowAuth.Password = Settings.Password;
                    nowAuth.Type = (NowAuthType)type;
                    nowAuth.Init();
                    break;
                case NowAuthType.Pin:
                    // PIN is used only when the native side reports support for it. Otherwise
                    // authentication is declined. The friendly name and text are set on Pfp after
                    // Init.
                    if (nowAuth.IsSupported(NowAuthType.Pin))
                    {
                        nowAuth.Type = NowAuthType.Pin;
                        nowAuth.Init();
                        nowAuth.Pfp.FriendlyName = Settings.FriendlyName;
                        nowAuth.Pfp.FriendlyText = Settings.FriendlyText;
                    }
                    else
                    {
                        return false;
                    }
                    break;
                case NowAuthType.UsernameAndPassword:
                    nowAuth.Username = Settings.Username;
                    nowAuth.Password = Settings.Password;
                    nowAuth.Type = (NowAuthType)type;
                    nowAuth.Init();
                    break;
                // Any value outside the handled enum members declines authentication.
                default:
                    return false;
            }

            return true;
        }

        private void WaykSharee_OnMouseCursor(nint icon)
        {
            OnMouseCursor?.Invoke(icon);
        }


        private void WaykSharee_OnTerminated(bool passive, string text)
        {
            OnShareeTerminated?.Invoke(passive, text);
        }

        /// <summary>
        /// The tests are not exclusive, so a channel that matched more than one type would be
        /// stored in each matching field. The clipboard channel is only stored; no callbacks are
        /// attached to it.
        /// </summary>
        private void WaykSharee_OnChannelOpen(NowSharee sharee, NowChannel channel)
        {
            if (channel is NowFileTransferChannel fileTransferChannel)
            {
                nowFileTransfer = fileTransferChannel;
                SetFileTransferCallbacks();
            }

            if (channel is NowChatChannel chatChannel)
            {
                nowChat = chatChannel;
                SetChatCallbacks();
            }

            if (channel is NowExecChannel execChannel)
            {
                nowExec = execChannel;
                SetExecCallbacks();
            }

            if (channel is NowClipboardChannel clipboardChannel)
            {
                nowClipboard = clipboardChannel;
            }
        }

        /// <summary>
        /// With no listener, the native side receives false.
        /// </summary>
        private bool WaykSharee_OnAssociateInfo(string msg, int flags)
        {
            return OnInfoAssociated?.Invoke(msg, flags) ?? false;
        }

        /// <summary>
        /// Decodes the update into the renderer's buffer at (X, Y). The stride is SurfaceWidth * 4
        /// bytes per row; for a 1920-wide surface that is 7680. Renderer must be set, and the
        /// buffer must already match the current surface size, which Start and SetSurface set up.
        /// </summary>
        private void NowSharee_OnGraphicsUpdate(NowSharee sharee, NowGraphicsUpdateEventArgs graphics)
        {
            nowCodec.Decode(Renderer.MemoryBuffer.Handle, SurfaceWidth * 4, (uint)graphics.X, (uint)graphics.Y,
                (uint)graphics.Width, (uint)graphics.Height, graphics.Buffer,
                graphics.BufferSize, graphics.CodecId);
            // The rectangle is posted through ThreadManager only after decoding has finished
            // writing the pixels.
            ThreadManager.Invoke(() => RegionUpdated?.Invoke((int)graphics.X, (int)graphics.Y, (int)graphics.Width, (int)graphics.Height), false, false);
        }

        /// <summary>
        /// Builds the native session from Settings. Any exception is logged and turned into an
        /// error Result, so objects assigned before the throw stay set while later ones, including
        /// callbacks, do not.
        /// </summary>
        public Result Initialize()
        {
            Result result = Result.Success;
            nowApp = NowApp.Instance;

            // Subscribed before the try, so it is in place even when the rest of setup fails.
            RegionUpdated += OnRegionUpdated;

            try
            {
                var nowI18n = NativeNow.NowI18n_Get(false);
                // Only French and English are selected. Any other current culture falls back to
                // "en". The native UTF-8 string is freed when the using block ends, after
                // SetLanguage has run.
                using (var lang = (NativeUtf8String)(LocalizationManager.CurrentCulture.TwoLetterISOLanguageName == "fr" ? "fr" : "en"))
                {
                    NativeNow.NowI18n_SetLanguage(nowI18n, (nint)lang);
                }

                NativeNow.NowI18n_Init(nowI18n);

                nowApp.LoadLicense();

                // The sharee is created from a NowSettings built out of Settings. Every sub-object
                // below is read from it, so this line must come first.
                nowSharee = new NowSharee(GetNowSettings(Settings));

                nowKeyboard = nowSharee.Keyboard;
                nowLicense = new NowLicense();

                nowCapabilities = nowSharee.Capabilities;
                nowAuth = nowSharee.Auth;
                nowAccess = nowSharee.Access;
                nowInput = nowSharee.Input;
                nowCodec = nowSharee.Codec;
                nowSurfaceManager = nowSharee.SurfaceManager;

                if (Settings.UseWaykDen)
                {
                    // Den properties are changed between EditEnter and EditLeave. The auth context
                    // is then set, with null when DenAuthContextId is null, and the Den is started
                    // before it is attached to the sharee.
                    using (var nowDen = NowDen.Get(Settings.Denuri.AbsoluteUri))
                    {
                        nowDen.EditEnter();

                        nowDen.OnDemand = true;
                        nowDen.Enabled = true;

                        nowDen.EditLeave();

                        nowDen.AuthContextId = Settings.DenAuthContextId?.ToString();

                        nowDen.Start();

                        nowSharee.Den = nowDen;
                    }
                }

                SetCallbacks();
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);

                result = new Result(new Error(ex.ToString()));
            }

            return result;
        }

        /// <summary>
        /// Takes the memory buffer's lock while the renderer handles the updated rectangle.
        /// </summary>
        private void OnRegionUpdated(int x, int y, int width, int height)
        {
            lock (Renderer.MemoryBuffer.Lock)
            {
                Renderer.RegionUpdated(new Rectangle(x, y, width, height));
            }
        }

        public nint CreateInvitation(string link)
        {
            return nowInvitation.CreateInvitation(link);
        }

        public void OpenLink(string link)
        {
            nowInvitation.OpenLink(link);
        }

        /// <summary>
        /// Both getters convert a native UTF-8 pointer into a managed string.
        /// </summary>
        public string GetTargetID()
        {
            return WaykMarshaller.GetUtf8String(nowInvitation.GetTargetID());
        }

        public string GetDenUrl()
        {
            return WaykMarshaller.GetUtf8String(nowInvitation.GetDenUrl());
        }

        public void SetRenderer(IRenderer renderer)
        {
            Renderer = renderer;
        }

        /// <summary>
        /// Copies the display and target options into native settings. QualityMode and
        /// LoginSessionType are cast straight to the native enums, and Port is cast to uint.
        /// </summary>
        private NowSettings GetNowSettings(WaykShareeSettings settings)
        {
            return new NowSettings()
            {
                DisableWallpaper = settings.DisableWallpaper,
                DisableFullWindowDrag = settings.DisableFullWindowDrag,
                DisableMenuAnimation = settings.DisableMenuAnimation,
                QualityMode = (NowQualityMode)settings.QualityMode,
                TargetHostname = settings.Hostname,
                TargetPassword = settings.Password,
                TargetPort = (uint)settings.Port,
                LoginSessionType = (NowLoginSessionType)settings.LoginSessionType
            };
        }

        /// <summary>
        /// On failure the native status code becomes the Error's code, and its text comes from
        /// NowStatus_GetText.
        /// </summary>
        public Result Connect()
        {
            if (nowSharee.Connect(Settings.Hostname, Settings.UseWaykDen))
            {
                return new Result(true);
            }

            string lname = GetText(nowSharee.Status);

            return new Result(new Error((int)nowSharee.Status, lname));
        }

        /// <summary>
        /// Does nothing unless Initialize created both the sharee and the codec. Codec size and
        /// renderer buffer both use the current surface size. For 1920x1080 the buffer is 1920 *
        /// 1080 * 4 = 8,294,400 bytes.
        /// </summary>
        public void Start()
        {
            if (nowSharee != null && nowCodec != null)
            {
                nowCodec.SetSize(SurfaceWidth, SurfaceHeight);
                nowSharee.Start();
                Renderer.Initialize(UnmanagedMemoryBuffer.NewInstance((int)(SurfaceWidth * SurfaceHeight) * 4),
                    (int)SurfaceWidth, (int)SurfaceHeight);
            }
        }

        private string GetText(uint status)
        {
            return WaykMarshaller.GetUtf8String(NativeNow.NowStatus_GetText(status));
        }

        /// <summary>
        /// Sends a fixed step of 100 for each call, negative for Down. Only the vertical value is
        /// set; the other delta is 0. It always returns true.
        /// </summary>
        public bool SendMouseScroll(WaykMouseButtons flags, ScrollDirection direction)
        {
            const int sample = 100;
            int p = direction == ScrollDirection.Down ? -sample : sample;

            nowSharee.SendScrollEvent((byte)flags, 0, p);

            return true;
        }

        /// <summary>
        /// Coordinates pass through Renderer.ScaleInput before sending. This method and
        /// SendMouseInput are identical, and the button state is carried only by flags. Both always
        /// return true.
        /// </summary>
        public bool SendMouseUp(WaykMouseButtons flags, int x, int y)
        {
            var (item1, item2) = Renderer.ScaleInput(x, y);
            nowSharee.SendMouseEvent((byte)flags, item1, item2);

            return true;
        }

        public bool SendMouseInput(WaykMouseButtons flags, int x, int y)
        {
            var (item1, item2) = Renderer.ScaleInput(x, y);
            nowSharee.SendMouseEvent((byte)flags, item1, item2);

            return true;
        }

        /// <summary>
        /// After switching surfaces, a fresh buffer sized from the sharee's current surface
        /// dimensions is given to the renderer.
        /// </summary>
        public void SetSurface(ushort id)
        {
            nowSurfaceManager.SetSurface(id);
            _ = nowSurfaceManager.Surface;
            Renderer.Initialize(UnmanagedMemoryBuffer.NewInstance((int)(SurfaceWidth * SurfaceHeight) * 4),
                (int)SurfaceWidth, (int)SurfaceHeight);
        }

        /// <summary>
        /// The key code is mapped to a virtual key code, and bit 16 carries the down flag. For
        /// example, code 0x41 pressed gives 0x10041 and released gives 0x41.
        /// </summary>
        public bool SendKeyInput(uint key, bool down)
        {
            const int WAYK_VK_FASTPATH_SCANCODE = 2;
            uint virtualKeyCode = NativeNow.NowTie_GetVirtualKeyCodeFromKeyCode(key, WAYK_VK_FASTPATH_SCANCODE);
            uint parameter = (uint)((down ? 1 : 0) << 16) | virtualKeyCode;

            nowKeyboard.Input(parameter);

            return true;
        }

        public void Close()
        {
            const uint NOW_REASON_APP_DISCONNECT = 0x00010001;
            nowSharee.Close(NOW_REASON_APP_DISCONNECT);
        }

        /// <summary>
        /// Returns the native localized text for value. The temporary UTF-8 copy is freed once the
        /// result has been read back.
        /// </summary>
        public string T(string value)
        {
            using (var s = (NativeUtf8String)value)
            {
                return WaykMarshaller.GetUtf8String(NativeNow.NowT((nint)s));
            }
        }

        /// <summary>
        /// Disposes only the sharee. Call Close first so the session ends with the disconnect
        /// reason.
        /// </summary>
        public void Uninitialize()
        {
            nowSharee.Dispose();
        }

        /// <summary>
        /// Maps a label for each surface to its ID. ToDictionary throws ArgumentException if two
        /// surfaces give the same label.
        /// </summary>
        public Dictionary<string, ushort> GetAvailableDisplays()
        {
            return nowSurfaceManager.Surfaces
                .ToDictionary(SetSurfaceName, surface => surface.surfaceId);
        }

        /// <summary>
        /// Builds the label "[id] WxH" followed by the signed left and top offsets, adding "+" when
        /// a value is not negative. For example, id 2 with left -1920, top 0, right 0 and bottom
        /// 1080 gives "[2] 1920x1080 -1920+0".
        /// </summary>
        private string SetSurfaceName(NowSurfaceDefStruct surface)
        {
            var width = surface.right - surface.left;
            var height = surface.bottom - surface.top;
            return
                $"[{surface.surfaceId}] {width}x{height} {(surface.left < 0 ? string.Empty : "+")}{surface.left}{(surface.top < 0 ? string.Empty : "+")}{surface.top}";
        }

        public void ToggleViewOnlyMode()
        {
            nowInput.ToggleViewOnlyMode();
        }

        public bool ViewOnlyMode => nowInput.GetViewOnlyMode();

        public void SendActionEvent(NowInputActionFlags flags, NowInputAction code)
        {
            nowSharee.SendActionEvent(flags, code);
        }

        public void SendRequest(WaykAccessControl id)
        {
            nowAccess.SendRequest(id);
        }

        public bool GetAccessControlIsEnabled(WaykAccessControl accessControl)
        {
            return nowAccess.IsEnabled(accessControl);
        }

        public bool GetAccessControlCanEnable(WaykAccessControl accessControl)
        {
            return nowAccess.CanEnable(accessControl);
        }

        /// <summary>
        /// Returns 0 until an exec channel has opened.
        /// </summary>
        public uint GetServerCapset()
        {
            return nowExec?.GetServerCapset() ?? 0;
        }

        /// <summary>
        /// The capabilities argument is not read; the definition comes from the nowCapabilities
        /// object captured in Initialize.
        /// </summary>
        private NativeNowInputActionDef? GetInputActionDef(nint capabilities, ushort code)
        {
            return nowCapabilities.GetInputActionDef((NowInputAction)code);
        }

        private nint GetCapabilities()
        {
            return (nint)nowSharee.Capabilities;
        }

        /// <summary>
        /// True only when the capability defines Ctrl+Alt+Del and its flags equal the default
        /// value.
        /// </summary>
        public bool ShowCtrlAltDel()
        {
            NativeNowInputActionDef? actionDef = GetInputActionDef(GetCapabilities(), (ushort)NowInputAction.CtrlAltDel);

            return actionDef != null && actionDef.Value.flags == default(NowInputActionFlags);
        }

        /// <summary>
        /// These send methods need the matching channel to be open, since they dereference its
        /// field without a null check.
        /// </summary>
        public nint SendFile(string fileName)
        {
            return nowFileTransfer.SendFile(fileName);
        }

        public nint SendRun(string command)
        {
            return nowExec.Run(command);
        }

        public nint SendCommand(string command)
        {
            return nowExec.Cmd(command);
        }

        public nint SendStartProcess(string command, string parameters, string directory)
        {
            return nowExec.StartProcess(command, parameters, directory);
        }

        public nint SendBatch(string command)
        {
            return nowExec.Batch(command);
        }

        public nint SendShell(string content, string shell)
        {
            return nowExec.Shell(content, shell);
        }

        public nint SendPowerShell(string command)
        {
            return nowExec.PowerShell(command);
        }

        public nint SendAppleScript(string command)
        {
            return nowExec.AppleScript(command);
        }

        public int ActiveDisplay => nowSurfaceManager?.SurfaceId ?? 0;

        /// <summary>
        /// The native handle is wrapped as a NowObject and then cast to a transfer session.
        /// </summary>
        public void CancelFileTransfer(nint session)
        {
            nowFileTransfer.Cancel((NowFileTransferSession)(NowObject)session);
        }

        /// <summary>
        /// The int ID is truncated to ushort before lookup, so 70000 looks up session 4464.
        /// </summary>
        public void SuspendFileTransfer(int id)
        {
            nowFileTransfer.Suspend(nowFileTransfer.GetSessionByID((ushort)id));
        }

        public void ResumeFileTransfer(int id)
        {
            nowFileTransfer.Resume(nowFileTransfer.GetSessionByID((ushort)id));
        }

        /// <summary>
        /// Retries the transfer with the given ID and file name. On success, session receives the
        /// new transfer session.
        /// </summary>
        public bool RetryFileTransfer(out NowFileTransferSession session, int id, string filename)
        {
            return nowFileTransfer.TryRetry(filename, (ushort)id, out session);
        }

        public void SendText(string msg)
        {
            nowChat.SendText(msg);
        }

        /// <summary>
        /// Clipboard enter and leave calls do nothing until a clipboard channel has opened.
        /// </summary>
        public void ClipboardChannel_Enter()
        {
            nowClipboard?.OnEnter();
        }

        public void ClipboardChannel_Leave()
        {
            nowClipboard?.OnLeave();
        }
    }

    /// <summary>
    /// Plain options holder read by WaykSharee. Port is cast to uint and AuthType is cast to byte
    /// when they are used.
    /// </summary>
    public class WaykShareeSettings
    {
        public int Port { get; set; } = 4489;
        public string Hostname { get; set; }

        public string Username { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Only AbsoluteUri is read, and only when UseWaykDen is true. Denuri must then be set, or
        /// Initialize fails with an error Result.
        /// </summary>
        public Uri Denuri { get; set; }
        public Guid? DenAuthContextId { get; set; }

        public bool UseWaykDen { get; set; }

        public string RegistrationSerial { get; set; }

        public bool IsEnterpriseVersion { get; set; }
        public uint QualityMode { get; set; } = 2;
        public int AuthType { get; set; } = 2;
        public string FriendlyName { get; set; }
        public string FriendlyText { get; set; }

        public string Answer { get; set; }
        public string Language { get; set; } = "en";

        public string UniqueID { get; set; }

        public bool DisableWallpaper { get; set; }
        public bool DisableFullWindowDrag { get; set; }

        public bool DisableMenuAnimation { get; set; }

        public int AuthTimeout { get; set; } = 20;
        public uint LoginSessionType { get; set; }
    }
}
