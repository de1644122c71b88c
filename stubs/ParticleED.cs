// Stand-in for the native half of the C++/CLI assembly: the ParticleED engine (a Direct3D particle
// renderer with sound) and the C++ runtime calls. It is not the engine: it keeps each engine's settings
// and particle count, draws and plays nothing, and lets ParticleED_Interface run.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ParticleED
{
	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct IParticleED
	{
		public int Index;
	}

	internal class EngineState
	{
		public uint Left, Top, Width, Height;
		public float Zoom;
		public uint BGColor, GridColor, SubGridColor, EnableGrid, EnableSubGrid, GridStep, SubGridStep;
		public float MasterVolume;
		public uint Seed;
		public int ReverseY, ReverseRot, SoundOn, PlayOn;
		public bool MoveOn, RotateOn;
		public float MovingValue, RotationValue;
		public uint ParticleCount;
	}
}

namespace std
{
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct NativeBlock
	{
		public int Size;
		public uint Block;
	}
}

internal static unsafe class Module1
{
	internal static readonly List<ParticleED.EngineState> Engines = new List<ParticleED.EngineState>();

	private static readonly List<IntPtr> Blocks = new List<IntPtr>();

	/// <summary>
	/// AllocHGlobal throws OutOfMemoryException when memory runs out, where C++ operator new throws
	/// std::bad_alloc.
	/// </summary>
	public static void* @new(uint size)
	{
		return Marshal.AllocHGlobal((int)size).ToPointer();
	}

	public static void delete(void* memory)
	{
		Marshal.FreeHGlobal((IntPtr)memory);
	}

	public static void DeleteArray(void* buffer)
	{
		delete(buffer);
	}

	public static void CopyBlock(std.NativeBlock* target, std.NativeBlock* source)
	{
		if (source->Block == 0u)
		{
			return;
		}
		IntPtr copy = Marshal.AllocHGlobal(source->Size);
		Buffer.MemoryCopy(Blocks[(int)source->Block - 1].ToPointer(), copy.ToPointer(), source->Size, source->Size);
		Blocks.Add(copy);
		target->Size = source->Size;
		target->Block = (uint)Blocks.Count;
	}

	public static void FreeBlock(uint block)
	{
		Marshal.FreeHGlobal(Blocks[(int)block - 1]);
		Blocks[(int)block - 1] = IntPtr.Zero;
	}

	private static ParticleED.EngineState State(ParticleED.IParticleED* engine)
	{
		return Engines[engine->Index];
	}

	public static ParticleED.IParticleED* ConstructParticleED(ParticleED.IParticleED* engine)
	{
		Engines.Add(new ParticleED.EngineState());
		engine->Index = Engines.Count - 1;
		return engine;
	}

	public static void DestroyParticleED(ParticleED.IParticleED* engine)
	{
		Engines[engine->Index] = null;
	}

	public static int DrawScreen(ParticleED.IParticleED* engine)
	{
		ParticleED.EngineState state = State(engine);
		if (state.Width == 0u || state.Height == 0u)
		{
			return 0;
		}
		if (state.PlayOn != 0)
		{
			state.ParticleCount++;
		}
		return 1;
	}

	public static uint GetOpenedProjectParticleCount(ParticleED.IParticleED* engine)
	{
		return State(engine).ParticleCount;
	}

	public static int ClearLoadedProjectParamsBuffer(ParticleED.IParticleED* engine)
	{
		ParticleED.EngineState state = State(engine);
		int held = state.ParticleCount != 0u ? 1 : 0;
		state.ParticleCount = 0u;
		return held;
	}

	public static void SetViewZoom(ParticleED.IParticleED* engine, float zoom)
	{
		State(engine).Zoom = zoom;
	}

	public static int SetBGColor(ParticleED.IParticleED* engine, uint BGColor, uint GridColor, uint SubGridColor, uint bEnableGrid, uint bEnableSubGrid, uint GridStep, uint SubGridStep, float fMasterVolume)
	{
		ParticleED.EngineState state = State(engine);
		state.BGColor = BGColor;
		state.GridColor = GridColor;
		state.SubGridColor = SubGridColor;
		state.EnableGrid = bEnableGrid;
		state.EnableSubGrid = bEnableSubGrid;
		state.GridStep = GridStep;
		state.SubGridStep = SubGridStep;
		state.MasterVolume = fMasterVolume;
		return 1;
	}

	public static void CleanupResources(ParticleED.IParticleED* engine)
	{
		ParticleED.EngineState state = State(engine);
		state.Width = 0u;
		state.Height = 0u;
	}

	public static int ResizeView(ParticleED.IParticleED* engine, uint left, uint top, uint width, uint height)
	{
		ParticleED.EngineState state = State(engine);
		state.Left = left;
		state.Top = top;
		state.Width = width;
		state.Height = height;
		return width != 0u && height != 0u ? 1 : 0;
	}

	public static int SetRandomSeed(ParticleED.IParticleED* engine, uint seed)
	{
		State(engine).Seed = seed;
		return 1;
	}

	public static void ClearCurrentParticle_And_Define(ParticleED.IParticleED* engine)
	{
		State(engine).ParticleCount = 0u;
	}

	public static void SetViewOptionSetting(ParticleED.IParticleED* engine, int b_reverse_y, int b_reverse_rot)
	{
		ParticleED.EngineState state = State(engine);
		state.ReverseY = b_reverse_y;
		state.ReverseRot = b_reverse_rot;
	}

	public static void SetSoundOnOff(ParticleED.IParticleED* engine, int b_sound_on)
	{
		State(engine).SoundOn = b_sound_on;
	}

	public static void SetEffectPlayState(ParticleED.IParticleED* engine, int b_play_on, bool b_move_on, bool b_rotate_on)
	{
		ParticleED.EngineState state = State(engine);
		state.PlayOn = b_play_on;
		state.MoveOn = b_move_on;
		state.RotateOn = b_rotate_on;
	}

	public static void SetEffectMovingState(ParticleED.IParticleED* engine, float f_value)
	{
		State(engine).MovingValue = f_value;
	}

	public static void SetEffectRotationState(ParticleED.IParticleED* engine, float f_value)
	{
		State(engine).RotationValue = f_value;
	}
}
