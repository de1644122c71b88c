/*
 * Wraps a native particle editor object in a disposable managed class, plus native-interop helpers
 * that support it. The constructor allocates and constructs the native object and keeps its
 * pointer. The other public methods of the wrapper each forward that pointer and their arguments
 * to a Module1 function, and some turn bools into 1/0 or integer results into bool. Disposal,
 * whether explicit or by the finalizer, destroys and frees the native object and then nulls the
 * pointer. The helper types own native string buffers, copy and free a two-word native buffer, and
 * run registered handlers under a lock when the domain unloads or the process exits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security;
using System.Threading;

namespace ParticleEDI
{
	public class ParticleED_Interface : IDisposable
	{
		/// <summary>
		/// Set once by the constructor and cleared to null by ReleaseNative; it stays null if
		/// Module1.@new returned null.
		/// </summary>
		private unsafe ParticleED.IParticleED* pIParticleED;

		private unsafe void ThrowExceptionW(char* lpwszMsg)
		{
			// Builds the message from a null-terminated UTF-16 buffer and throws it as a plain
			// Exception.
			throw new Exception(new string(lpwszMsg));
		}

		private unsafe void ThrowExceptionA(sbyte* lpszMsg)
		{
			throw new Exception(new string(lpszMsg));
		}

		public unsafe ParticleED_Interface()
		{
			// Four bytes are requested; when the result is null, construction is skipped and the
			// stored pointer stays null.
			ParticleED.IParticleED* memory = (ParticleED.IParticleED*)Module1.@new(4u);
			// The flag becomes true only if ConstructParticleED returns normally; if it throws,
			// the finally block frees the raw memory and the exception still propagates.
			bool constructed = false;
			ParticleED.IParticleED* instance;
			try
			{
				instance = memory != null ? Module1.ConstructParticleED(memory) : null;
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					Module1.delete(memory);
				}
			}
			pIParticleED = instance;
		}

		/// <summary>
		/// Runs only when Dispose() was never called, because Dispose() suppresses finalization.
		/// </summary>
		~ParticleED_Interface()
		{
			Dispose(false);
		}

		private unsafe void ReleaseNative()
		{
			ParticleED.IParticleED* instance = pIParticleED;
			if (instance != null)
			{
				// Native teardown runs before the memory is freed, and the null afterwards makes a
				// second Dispose or a later finalizer do nothing.
				Module1.DestroyParticleED(instance);
				Module1.delete(instance);
				pIParticleED = null;
			}
		}

		public unsafe int DrawScreen()
		{
			return Module1.DrawScreen(pIParticleED);
		}

		public unsafe uint GetOpenedProjectParticleCount()
		{
			return Module1.GetOpenedProjectParticleCount(pIParticleED);
		}

		public unsafe bool ClearLoadedProjectParamsBuffer()
		{
			// Only a result of exactly 1 counts as success here, whereas SetBGColor, ResizeView
			// and SetRandomSeed accept any nonzero value.
			return Module1.ClearLoadedProjectParamsBuffer(pIParticleED) == 1;
		}

		public unsafe void SetViewZoom(float zoom)
		{
			Module1.SetViewZoom(pIParticleED, zoom);
		}

		public unsafe bool SetBGColor(
			uint BGColor,
			uint GridColor,
			uint SubGridColor,
			uint bEnableGrid,
			uint bEnableSubGrid,
			uint GridStep,
			uint SubGridStep,
			float fMasterVolume)
		{
			return Module1.SetBGColor(pIParticleED, BGColor, GridColor, SubGridColor, bEnableGrid, bEnableSubGrid, GridStep, SubGridStep, fMasterVolume) != 0;
		}

		public unsafe void CleanupResources()
		{
			Module1.CleanupResources(pIParticleED);
		}

		public unsafe bool ResizeView(
			uint left,
			uint top,
			uint width,
			uint height)
		{
			return Module1.ResizeView(pIParticleED, left, top, width, height) != 0;
		}

		public unsafe bool SetRandomSeed(uint seed)
		{
			return Module1.SetRandomSeed(pIParticleED, seed) != 0;
		}

		public unsafe void ClearCurrentParticle_And_Define()
		{
			Module1.ClearCurrentParticle_And_Define(pIParticleED);
		}

		public unsafe void SetViewOptionSetting(
			bool b_reverse_y,
			bool b_reverse_rot)
		{
			// For example, true/false becomes 1/0 before the call.
			Module1.SetViewOptionSetting(pIParticleED, b_reverse_y ? 1 : 0, b_reverse_rot ? 1 : 0);
		}

		public unsafe void SetSoundOnOff(bool b_sound_on)
		{
			Module1.SetSoundOnOff(pIParticleED, b_sound_on ? 1 : 0);
		}

		public unsafe void SetEffectPlayState(
			bool b_play_on,
			bool b_move_on,
			bool b_rotate_on)
		{
			Module1.SetEffectPlayState(pIParticleED, b_play_on ? 1 : 0, b_move_on, b_rotate_on);
		}

		public unsafe void SetEffectMovingState(float f_value)
		{
			Module1.SetEffectMovingState(pIParticleED, f_value);
		}

		public unsafe void SetEffectRotationState(float f_value)
		{
			Module1.SetEffectRotationState(pIParticleED, f_value);
		}

		/// <summary>
		/// bDtor is ignored, so the explicit path and the finalizer path both release the native
		/// object.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool bDtor)
		{
			ReleaseNative();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}

namespace msclr.interop
{
	internal class context_node_base
	{
		public static bool _Needs_Context = true;

		public context_node_base()
		{
		}
	}

	internal class marshal_context : IDisposable
	{
		/// <summary>
		/// Entries that implement IDisposable are disposed when the context is disposed; other
		/// entries are skipped.
		/// </summary>
		internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

		public marshal_context()
		{
		}

		private void CleanUp()
		{
			foreach (object node in _clean_up_list)
			{
				IDisposable disposable = node as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
		}

		protected virtual void Dispose(bool bDtor)
		{
			// Cleanup runs only on explicit Dispose; this class has no finalizer.
			if (bDtor)
			{
				CleanUp();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

	internal class NativeAnsiString : context_node_base, IDisposable
	{
		private unsafe sbyte* _ptr;

		~NativeAnsiString()
		{
			Dispose(false);
		}

		private unsafe void FreeBuffer()
		{
			// _ptr is set to null after the free, so a repeated call passes null to DeleteArray.
			Module1.DeleteArray(_ptr);
			_ptr = null;
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool bDtor)
		{
			FreeBuffer();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

	internal class NativeUnicodeString : context_node_base, IDisposable
	{
		private IntPtr _ip;

		public unsafe NativeUnicodeString(char** _to_object, string _from_object)
		{
			// StringToHGlobalUni allocates a null-terminated UTF-16 copy, and a null string yields
			// IntPtr.Zero, which makes *_to_object null; the memory lives until this object is
			// disposed.
			_ip = Marshal.StringToHGlobalUni(_from_object);
			*_to_object = (char*)_ip.ToPointer();
		}

		~NativeUnicodeString()
		{
			Dispose(false);
		}

		private void FreeBuffer()
		{
			// This guard keeps a second Dispose, or the finalizer after Dispose, from freeing the
			// block twice.
			if (_ip != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(_ip);
				_ip = IntPtr.Zero;
			}
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool bDtor)
		{
			FreeBuffer();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}

namespace std
{
	/// <summary>
	/// The struct is two 4-byte words, and the second word holds a block handle.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct NativeBuffer
	{
		[SpecialName]
		public static unsafe void CopyConstruct(NativeBuffer* target, NativeBuffer* source)
		{
			*(int*)target = 0;
			*(int*)((byte*)target + 4) = 0;
			Module1.CopyBlock((NativeBlock*)target, (NativeBlock*)source);
		}

		[SpecialName]
		public static unsafe void DestroyBuffer(NativeBuffer* buffer)
		{
			// A zero handle in the second word means there is nothing to free.
			uint block = *(uint*)((byte*)buffer + 4);
			if (block != 0u)
			{
				Module1.FreeBlock(block);
			}
		}
	}
}

namespace CrtImplementationDetails
{
	/// <summary>
	/// Because this is a Stack, unload handlers run in reverse order of registration.
	/// </summary>
	internal class ModuleUninitializer : Stack
	{
		private static object @lock;

		internal static ModuleUninitializer _ModuleUninitializer;

		[SecuritySafeCritical]
		internal void AddHandler(EventHandler handler)
		{
			bool lockTaken = false;
			// The constrained region and PrepareDelegate prepare the handler ahead of time so that
			// it can run during unload.
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				Monitor.Enter(@lock, ref lockTaken);
				RuntimeHelpers.PrepareDelegate(handler);
				Push(handler);
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(@lock);
				}
			}
		}

		[SecurityCritical]
		static ModuleUninitializer()
		{
			@lock = new object();
			// Creating the singleton here subscribes it to the unload events once per domain.
			_ModuleUninitializer = new ModuleUninitializer();
		}

		[SecuritySafeCritical]
		private ModuleUninitializer()
		{
			EventHandler handler = new EventHandler(SingletonDomainUnload);
			// The same handler is attached to both DomainUnload and ProcessExit.
			AppDomain.CurrentDomain.DomainUnload += handler;
			AppDomain.CurrentDomain.ProcessExit += handler;
		}

		[SecurityCritical]
		[PrePrepareMethod]
		private void SingletonDomainUnload(object source, EventArgs arguments)
		{
			bool lockTaken = false;
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				// The lock is held while the handlers run, so a concurrent AddHandler waits until
				// they finish.
				Monitor.Enter(@lock, ref lockTaken);
				foreach (object handler in this)
				{
					((EventHandler)handler)(source, arguments);
				}
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(@lock);
				}
			}
		}
	}

	[Serializable]
	internal class OpenMPWithMultipleAppdomainsException : Exception
	{
		protected OpenMPWithMultipleAppdomainsException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public OpenMPWithMultipleAppdomainsException()
		{
		}
	}
}
