/*
 * Starts executables inside a Windows AppContainer sandbox and grants that container access to
 * files and folders. CreateProfile creates the named container profile, or derives the SID of an
 * existing one. GrantAccess and RunProcess both begin by calling it. GrantAccess merges an allow
 * entry for that SID into the DACL of each listed path. RunProcess builds a process attribute list
 * around the SID, merges the user's default environment with a few variables from this process,
 * and can route the child's standard streams through a relay. RunProcessResult returns the process
 * handle and the relay to the caller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;
using System.Threading;
using Licensing;
using Scheduling;

#pragma warning disable CA1416 // This call site is reachable on all platforms. 
#pragma warning disable CA2000 // Dispose objects before loss of scope
#pragma warning disable CA2012 // Use ValueTasks correctly
#pragma warning disable IDE0057 // Substring can be simplified

namespace Xml;

internal static class AppContainerHelper
{
	/// <summary>
	/// Serializes the read-modify-write of DACLs in GrantAccess, so two threads of this process
	/// adding entries to the same path cannot overwrite each other's new entry.
	/// </summary>
	private static readonly object s_frpLock = new();

	[SupportedOSPlatform("windows8.0")]
	public static SafeSidHandle CreateProfile(string name, ILogSink debugLog)
	{
		PlatformInfo.ThrowIfNotWindows();

		var result = SecurityApi.CreateAppContainerProfile(
			name,
			"Dorvetec Scripting Host Executable",
			"The executable used to sandbox user script for Dorvetec",
			null, // capabilities - These capabilities will be enabled for the container. UNFORTUNATELY this option is not
			//          compatible with executable binaries. The standard AC permissions ARE in effect.
			out var sid
			);

		// The SID is wrapped at once, so the retry and the already-exists branch each dispose the
		// previous SID before replacing it.
		var sth = new SafeSidHandle(sid);
		// Only one retry is made, after a 250 ms pause. A second E_UNEXPECTED is not an
		// already-exists result, so it reaches the failure branch below and throws.
		if (result == AppContainerResult.E_UNEXPECTED)
		{
			debugLog?.LogMessage("CreateAppContainerProfile() returned E_UNEXPECTED, retrying after brief pause...");
			Thread.Sleep(250); // in case of HostingEnvironment race condition as in SIM-22661 wait just a bit and try again
			sth.Dispose();
			result = SecurityApi.CreateAppContainerProfile(
				name,
				"Dorvetec Scripting Host Executable",
				"The executable used to sandbox user script for Dorvetec",
				null, // capabilities - These capabilities will be enabled for the container. UNFORTUNATELY this option is not
				//          compatible with executable binaries. The standard AC permissions ARE in effect.
				out sid
				);

			sth = new(sid);
		}

		// An existing profile with this name is not an error. Its SID is derived from the name
		// instead, so repeated calls for one name give the same SID.
		if (result == SecurityApi.HResultFromWin32(SecurityStatus.ERROR_ALREADY_EXISTS))
		{
			sth.Dispose(); // we don't need the SID anymore, don't force it to stay in memory
			var deriveResult = SecurityApi.DeriveAppContainerSid(name, out sid);
			sth = new(sid);
			if (deriveResult.IsFailure)
			{
				throw new InvalidOperationException($"Could not derive AppContainer profile '{name}'. Error code: {deriveResult.Value:X}.");
			}
		}
		else if (result.IsFailure)
		{
			throw new InvalidOperationException($"Could not create AppContainer profile for '{name}'. Error code: {result.Value:X}. " +
				$"If running under IIS, you may need to set 'Load User Profile' to True for the Application Pool.");
		}
		return sth;
	}

	[SupportedOSPlatform("windows8.0")]
	public static void GrantAccess(string name, ILogSink? debugLog, (string fileOrDirName, bool needsWriteAccess)[] filesAndDirectoriesToAccess)
	{
		PlatformInfo.ThrowIfNotWindows();

		// The SID is freed when this method returns, so sidRef is only valid inside it.
		using var sthHandle = CreateProfile(name, debugLog);
		var sidRef = (OpaqueReference)sthHandle.DangerousGetHandle();
		lock (s_frpLock)
			foreach (var (fileOrDirName, needsWriteAccess) in filesAndDirectoriesToAccess)
			{
				debugLog?.LogMessage($"Adding {fileOrDirName} to ACL with write access: {needsWriteAccess}");
				// This is the read-only default. With write access the mask is replaced by
				// FILE_ALL_ACCESS, not extended.
				var permissionsMask = AccessMask.SYNCHRONIZE |
					AccessMask.FILE_READ_ATTRIBUTES |
					AccessMask.FILE_GENERIC_READ |
					AccessMask.FILE_GENERIC_EXECUTE |
					AccessMask.FILE_WRITE_ATTRIBUTES |
					AccessMask.FILE_TRAVERSE;

				if (needsWriteAccess) permissionsMask = AccessMask.FILE_ALL_ACCESS;
				SetFilePermission(sidRef, fileOrDirName, NotifyKind.Kind1, (uint)permissionsMask);
			}
	}

	/// <summary>
	/// Adds one allow entry for the SID to the DACL of filePath and keeps the existing entries. It
	/// reads the current DACL, has SetEntriesInAcl merge the entry into a new ACL, and writes that
	/// ACL back. Owner and group are passed as zero, so only the DACL is written. Each failing step
	/// throws with its status and the last Win32 error.
	/// </summary>
	[SupportedOSPlatform("windows8.0")]
	private static unsafe void SetFilePermission(OpaqueReference sidRe, string filePath, NotifyKind objectType, uint desiredAccess)
	{
		PlatformInfo.ThrowIfNotWindows();

		var entry = new ExplicitAccess()
		{
			grfAccessMode = AccessMode.GRANT_ACCESS,
			grfAccessPermissions = desiredAccess,
			grfInheritance = OpenModeFlags.Option3,
			Trustee =
			{
				MultipleTrusteeOperation = MultipleTrusteeKind.NO_MULTIPLE_TRUSTEE,
				pMultipleTrustee = null,
				ptstrName = new TrusteeNamePointer((nint)sidRe),
				TrusteeType = InheritanceKind.TRUSTEE_IS_USER,
				TrusteeForm = TrusteeForm.TRUSTEE_IS_SID,
			},
		};

		var getResult = SecurityApi.GetNamedSecurityInfo(filePath,
			objectType,
			CreationFlags.Flag4,
			out var owner,
			out var group,
			out var pDACL,
			out _,
			out var pSD
			);

		SecurityApi.FreeSid(owner);
		SecurityApi.FreeSid(group);
		if (getResult != SecurityStatus.ERROR_SUCCESS)
		{
			throw new InvalidOperationException($"{nameof(SecurityApi.GetNamedSecurityInfo)}({filePath}) returned {getResult}. Last error: {new Win32Exception(Marshal.GetLastWin32Error()).Message}");
		}

		AclPointer* pNewDacl;
		// The count is 1 with the address of the single entry. pNewDacl receives a newly allocated
		// ACL, which is released with LocalFree at the end.
		var setResult1 = SecurityApi.SetEntriesInAcl(1, &entry, pDACL, &pNewDacl);

		if (setResult1 != SecurityStatus.ERROR_SUCCESS)
		{
			throw new InvalidOperationException($"{nameof(SecurityApi.SetEntriesInAcl)}({filePath}) returned {setResult1}. Last error: {new Win32Exception(Marshal.GetLastWin32Error()).Message}");
		}

		SecurityStatus res;

		// Pins the string so the native call gets a stable pointer to its characters.
		fixed (char* longFilePath = filePath)
		{
			res = SecurityApi.SetNamedSecurityInfo(
				new TrusteeNamePointer(longFilePath),
				objectType,
				CreationFlags.Flag4,
				new OpaqueReference(IntPtr.Zero),
				new OpaqueReference(IntPtr.Zero),
				pNewDacl,
				null
				);
		}

		if (res != SecurityStatus.ERROR_SUCCESS)
		{
			throw new InvalidOperationException($"{nameof(SecurityApi.SetNamedSecurityInfo)}({filePath}) returned {res}. Last error: {new Win32Exception(Marshal.GetLastWin32Error()).Message}");
		}

		unsafe
		{
			// The merged DACL and the security descriptor returned by the read are both freed with
			// LocalFree.
			if ((nint)pNewDacl != IntPtr.Zero)
			{
				SecurityApi.LocalFree(new LocalMemoryHandle(pNewDacl));
			}

			if ((nint)pSD.Pointer != IntPtr.Zero)
			{
				SecurityApi.LocalFree(new LocalMemoryHandle(pSD.Pointer));
			}
		}
	}

	/// <summary>
	/// Follows the same read, merge and write sequence as the path overload, but through an open
	/// handle, which must stay open for the whole call.
	/// </summary>
	[SupportedOSPlatform("windows8.0")]
	private static unsafe void SetFilePermission(OpaqueReference sidRef, SafeHandle handle, NotifyKind objectType, uint desiredAccess)
	{
		PlatformInfo.ThrowIfNotWindows();

		var entry = new ExplicitAccess()
		{
			grfAccessMode = AccessMode.GRANT_ACCESS,
			grfAccessPermissions = desiredAccess,
			grfInheritance = OpenModeFlags.Option3,
			Trustee =
			{
				MultipleTrusteeOperation = MultipleTrusteeKind.NO_MULTIPLE_TRUSTEE,
				pMultipleTrustee = null,
				ptstrName = new TrusteeNamePointer((nint)sidRef),
				TrusteeType = InheritanceKind.TRUSTEE_IS_USER,
				TrusteeForm = TrusteeForm.TRUSTEE_IS_SID,
			},
		};

		var getResult = SecurityApi.GetSecurityInfo(handle,
			objectType,
			CreationFlags.Flag4,
			out var owner,
			out var group,
			out var pDACL, 
			out _,
			out var pSD
			);

		SecurityApi.FreeSid(owner);
		SecurityApi.FreeSid(group);
		if (getResult != SecurityStatus.ERROR_SUCCESS)
		{
			throw new InvalidOperationException($"{nameof(SecurityApi.GetSecurityInfo)}() returned {getResult}. Last error: {new Win32Exception(Marshal.GetLastWin32Error()).Message}");
		}

		AclPointer* pNewDacl;
		var setResult1 = SecurityApi.SetEntriesInAcl(1, &entry, pDACL, &pNewDacl);

		if (setResult1 != SecurityStatus.ERROR_SUCCESS)
		{
			throw new InvalidOperationException($"{nameof(SecurityApi.SetEntriesInAcl)}() returned {setResult1}. Last error: {new Win32Exception(Marshal.GetLastWin32Error()).Message}");
		}

		var writeResult = SecurityApi.SetSecurityInfo(
			new NativePointer(handle.DangerousGetHandle()),
			objectType,
			CreationFlags.Flag4,
			new OpaqueReference(IntPtr.Zero),
			new OpaqueReference(IntPtr.Zero),
			pNewDacl,
			null
			);

		if (writeResult != SecurityStatus.ERROR_SUCCESS)
		{
			throw new InvalidOperationException($"{nameof(SecurityApi.SetSecurityInfo)}() returned {writeResult}. Last error: {new Win32Exception(Marshal.GetLastWin32Error()).Message}");
		}

		if ((nint)pNewDacl != IntPtr.Zero)
		{
			SecurityApi.LocalFree(new LocalMemoryHandle(pNewDacl));
		}

		if ((nint)pSD.Pointer != IntPtr.Zero)
		{
			SecurityApi.LocalFree(new LocalMemoryHandle(pSD.Pointer));
		}
	}

	/// <summary>
	/// Creates additional environment variables for block.
	/// </summary>
	/// <param name="copyFromFirst"> The current environment block which will be copied if not already present in block.</param>
	/// <param name="additionalEnvVariables">List variable names to copy to the new environment block.</param>
	/// <returns>Create an updated environment block.</returns>
	private static unsafe nint GetEnvironmentBlock(void* copyFromFirst, string[] additionalEnvVariables)
	{
		// A null pointer gives an empty dictionary, so the result then holds only the variables
		// copied from this process.
		var dict = ConvertToDictionary(copyFromFirst);

		// Names are looked up in this process. Blank names and unset or blank values are skipped,
		// so an entry already in the block keeps its value.
		foreach (var key in additionalEnvVariables)
		{
			if (string.IsNullOrWhiteSpace(key))
			{
				continue;
			}

			var value = Environment.GetEnvironmentVariable(key);

			if (!string.IsNullOrWhiteSpace(value))
			{
				dict[key] = value ?? "";
			}
		}

		var sb = new StringBuilder();
		
		// Each entry becomes name=value plus a terminator, ordered by name ignoring case. The
		// extra terminator ends the block in two nulls: PATH=a and TEMP=b give
		// "PATH=a\0TEMP=b\0\0".
		foreach (var kvp in dict.OrderBy(kvp => kvp.Key, StringComparer.OrdinalIgnoreCase))
		{
			sb.Append(kvp.Key);
			sb.Append('=');
			sb.Append(kvp.Value);
			sb.Append('\0');
		}

		sb.Append('\0');

		// The block is UTF-16 in unmanaged memory. The caller frees it with FreeHGlobal and must
		// pass the Unicode-environment flag to CreateProcess.
		return Marshal.StringToHGlobalUni(sb.ToString());
	}

	/// <summary>
	/// Converts an environment block pointer into a Dictionary.
	/// </summary>
	/// <param name="ptr">Pointer to wide string environment variables block.</param>
	/// <returns>Var Name to Value.</returns>
	private static unsafe Dictionary<string, string> ConvertToDictionary(void* ptr)
	{
		// Keys compare ignoring case, so a later entry that differs only in case overwrites an
		// earlier one.
		var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		if (ptr == null)
		{
			return result;
		}

		char* iter_ptr = (char*)ptr;

		// The block is a run of null-terminated strings ending at an empty one, so the loop stops
		// at the double null.
		while (*iter_ptr != '\0')
		{
			var envStr = new string(iter_ptr);
			var idx = GetEnvironmentVariableNameLength(envStr);

			// Strings with no '=' after their first character give -1 and are skipped.
			if (idx >= 0)
			{
				var varName = envStr.Substring(0, idx);
				var varValue = envStr.Substring(idx + 1);

				result[varName] = varValue;
			}

			iter_ptr += envStr.Length + 1; // include null terminator
		}

		return result;
	}

	/// <summary>
	/// Gets the (first equals divider) location in the string where ENV variable names are terminated.
	/// </summary>
	/// <param name="s">The string to parse.</param>
	/// <returns>The length of the ENV variable name.</returns>
	private static int GetEnvironmentVariableNameLength(string s)
	{
		if (string.IsNullOrEmpty(s))
		{
			return -1;
		}

		// A leading '=' belongs to the name, so the search starts at index 1. "=C:=C:\x" gives 3
		// and the name "=C:", while "PATH=a" gives 4.
		return (s[0] != '=') ? (s.IndexOf('=')) : (s.IndexOf('=', 1));
	}

	// The variables of this process handed on to a sandboxed child on top of the default
	// environment of the user.
	private static readonly string[] s_inheritedVariables = { "PATH", "TEMP", "TMP", "SystemRoot", "DOTNET_ROOT", "PYTHONUTF8" };

	/// <summary>
	/// Starts the executable inside the named AppContainer (created when missing); with
	/// lessPrivileged it runs as a less privileged AppContainer that does not get the rights
	/// granted to all application packages. Its standard streams go through a relay to the output
	/// logger when one is given. The caller owns the result and the process handle in it.
	/// </summary>
	[SupportedOSPlatform("windows8.0")]
	public static unsafe RunProcessResult RunProcess(string executablePath, string commandLine, bool createWindow, ILogSink? outputLog, ILogSink? debugLog, string containerName, bool lessPrivileged)
	{
		PlatformInfo.ThrowIfNotWindows();

		// The SID must outlive CreateProcess because capabilities points at it. The using keeps it
		// alive until the method returns.
		using var sidHandle = CreateProfile(containerName, debugLog);
		var sid = (OpaqueReference)sidHandle.DangerousGetHandle();
		string containerSid = SecurityApi.SidToString(sid) ?? string.Empty;

		ProcessOutputRelay? relay = outputLog != null ? new ProcessOutputRelay(outputLog) : null;
		var capabilities = new NativeProcess.SecurityCapabilities { AppContainerSid = (nint)sid };
		uint lpacPolicy = 1; // PROCESS_CREATION_ALL_APPLICATION_PACKAGES_OPT_OUT
		nint attributeSize = 0;
		// One attribute is for the container, plus one for the all-application-packages policy
		// when lessPrivileged is set.
		int attributeCount = lessPrivileged ? 2 : 1;
		// Sizing call: with no list it only reports the needed size in attributeSize, so its
		// failure result is ignored.
		NativeProcess.InitializeProcThreadAttributeList(IntPtr.Zero, attributeCount, 0, ref attributeSize);
		nint attributeList = Marshal.AllocHGlobal(attributeSize);
		nint environment = 0;
		void* userEnvironment = null;
		try
		{
			if (!NativeProcess.InitializeProcThreadAttributeList(attributeList, attributeCount, 0, ref attributeSize))
			{
				throw new Win32Exception(Marshal.GetLastWin32Error());
			}
			// The attribute list stores pointers to capabilities and lpacPolicy. These are stack
			// locals, and they stay valid through CreateProcess below.
			if (!NativeProcess.UpdateProcThreadAttribute(attributeList, 0, (nint)NativeProcess.ProcThreadAttributeSecurityCapabilities, (nint)(&capabilities), (nint)sizeof(NativeProcess.SecurityCapabilities), IntPtr.Zero, IntPtr.Zero))
			{
				throw new Win32Exception(Marshal.GetLastWin32Error());
			}
			if (lessPrivileged && !NativeProcess.UpdateProcThreadAttribute(attributeList, 0, (nint)NativeProcess.ProcThreadAttributeAllApplicationPackagesPolicy, (nint)(&lpacPolicy), (nint)sizeof(uint), IntPtr.Zero, IntPtr.Zero))
			{
				throw new Win32Exception(Marshal.GetLastWin32Error());
			}

			// The default environment of the user, with the variables the child needs from this
			// process on top.
			NativeProcess.CreateEnvironmentBlock(out userEnvironment, IntPtr.Zero, false);
			// CreateProcess copies this block into the child, so the block is freed in finally
			// whether the start succeeds or fails.
			environment = GetEnvironmentBlock(userEnvironment, s_inheritedVariables);

			var startupInfo = new NativeProcess.StartupInfoEx();
			// cb gives the extended size, which together with ExtendedStartupInfoPresent makes
			// CreateProcess read lpAttributeList.
			startupInfo.StartupInfo.cb = sizeof(NativeProcess.StartupInfoEx);
			startupInfo.lpAttributeList = attributeList;
			if (relay != null)
			{
				startupInfo.StartupInfo.dwFlags = NativeProcess.StartfUseStdHandles;
				startupInfo.StartupInfo.hStdInput = relay.InputPipe.ClientSafePipeHandle.DangerousGetHandle();
				startupInfo.StartupInfo.hStdOutput = relay.OutputPipe.ClientSafePipeHandle.DangerousGetHandle();
				startupInfo.StartupInfo.hStdError = relay.ErrorPipe.ClientSafePipeHandle.DangerousGetHandle();
			}

			// The Unicode flag matches the UTF-16 environment block built above.
			uint flags = NativeProcess.ExtendedStartupInfoPresent | NativeProcess.CreateUnicodeEnvironment;
			if (!createWindow)
			{
				flags |= NativeProcess.CreateNoWindow;
			}
			// CreateProcess may write into the command-line buffer, so it gets a mutable copy. A
			// null command line becomes empty.
			var commandLineBuffer = new StringBuilder(commandLine ?? string.Empty);
			debugLog?.LogMessage($"Starting '{executablePath}' in AppContainer '{containerName}' ({containerSid}).");
			// Handle inheritance is on only when a relay exists, so the client pipe ends reach the
			// child. The working directory is the executable's folder.
			if (!NativeProcess.CreateProcess(executablePath, commandLineBuffer, IntPtr.Zero, IntPtr.Zero, relay != null, flags, environment, System.IO.Path.GetDirectoryName(executablePath), ref startupInfo, out var processInformation))
			{
				throw new Win32Exception(Marshal.GetLastWin32Error());
			}
			// The thread handle is not needed. The process handle goes to the caller in the
			// result.
			NativeProcess.CloseHandle(processInformation.hThread);

			if (relay != null)
			{
				// The child holds its own copies of the client ends now.
				relay.InputPipe.DisposeLocalCopyOfClientHandle();
				relay.OutputPipe.DisposeLocalCopyOfClientHandle();
				relay.ErrorPipe.DisposeLocalCopyOfClientHandle();
				relay.Start(System.IO.Path.GetFileNameWithoutExtension(executablePath));
			}

			NativeProcess.ProcessIdToSessionId(processInformation.dwProcessId, out uint session);
			return new RunProcessResult(containerSid, session, processInformation.hProcess, relay);
		}
		catch
		{
			// On failure the relay is disposed here. On success it belongs to the returned result.
			relay?.Dispose();
			throw;
		}
		finally
		{
			// Runs on success and on failure. The attribute list and environment blocks are not
			// needed once CreateProcess has returned.
			NativeProcess.DeleteProcThreadAttributeList(attributeList);
			Marshal.FreeHGlobal(attributeList);
			if (environment != 0)
			{
				Marshal.FreeHGlobal(environment);
			}
			if (userEnvironment != null)
			{
				NativeProcess.DestroyEnvironmentBlock(userEnvironment);
			}
		}
	}

	/// <summary>
	/// Dispose releases only the stream relay. The process handle stays open for the caller to
	/// close.
	/// </summary>
	public record RunProcessResult(string containerSID, uint processSession, nint processHandle, ProcessOutputRelay? Streams) : IDisposable
	{
		public string ContainerSID { get; } = containerSID;
		public uint ProcessSession { get; } = processSession;
		public nint ProcessHandle { get; } = processHandle;

		[SupportedOSPlatform("windows5.1.2600")]
		public bool WaitForExit(TimeSpan waitTime)
		{
			// Returns true only when the process ended within waitTime, which is cut to whole
			// milliseconds (2.5 s waits 2500 ms). A timeout or a failed wait gives false.
			return SecurityApi.WaitForSingleObject(new NativePointer(ProcessHandle), (uint)waitTime.TotalMilliseconds) == WaitResult.WAIT_OBJECT_0;
		}

		public void Dispose() 
		{
			Streams?.Dispose();
		}
	}

	/// <summary>
	/// Treats a zero handle as invalid. Its release frees nothing and reports success.
	/// </summary>
	private class SafeProfileHandle : SafeHandle
	{
		public SafeProfileHandle(IntPtr handle) : base(handle, ownsHandle: true)
		{
		}

		public override bool IsInvalid => (handle == IntPtr.Zero);

		protected override bool ReleaseHandle()
		{
			return true;
		}
	}

	/// <summary>
	/// IsInvalid is always false, so release runs on dispose even when the handle is zero.
	/// </summary>
	internal class SafeSidHandle : SafeHandle
	{
		private static readonly IntPtr s_zero = new IntPtr(0);

		public unsafe OpaqueReference GetSidPointer() => new OpaqueReference((void*)DangerousGetHandle());

		internal SafeSidHandle() : base(s_zero, true) { }

		internal SafeSidHandle(IntPtr handle, bool ownsHandle = true) : base(s_zero, ownsHandle) => SetHandle(handle);

		public unsafe SafeSidHandle(OpaqueReference sid, bool ownsHandle = true) : base(s_zero, ownsHandle) => SetHandle((nint)sid.Reference);

		public override bool IsInvalid => false;

		protected override unsafe bool ReleaseHandle()
		{
			// FreeSid returns null on success, so a zero result counts as released.
			return (nint)SecurityApi.FreeSid((OpaqueReference)handle) == IntPtr.Zero;
		}
	}
}
