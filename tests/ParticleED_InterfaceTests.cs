/*
 * Checks ParticleED_Interface by driving it and reading the engine state back out of
 * Module1.Engines, whose newest entry is the one the editor's constructor just added. Each test
 * builds its own editor and disposes it.
 */
using ParticleEDI;
using Xunit;

public class ParticleED_InterfaceTests
{
	[Fact]
	public void CreatesAndReleasesTheEngine()
	{
		ParticleED_Interface editor = new ParticleED_Interface();
		// Constructing the editor appends one EngineState, so the last index is this editor's
		// slot; disposing nulls that slot.
		int index = Module1.Engines.Count - 1;
		Assert.NotNull(Module1.Engines[index]);
		editor.Dispose();
		Assert.Null(Module1.Engines[index]);
		// A second Dispose must not throw, or the test fails.
		editor.Dispose();
	}

	[Fact]
	public void SetsUpTheView()
	{
		using (ParticleED_Interface editor = new ParticleED_Interface())
		{
			ParticleED.EngineState state = Module1.Engines[^1];
			Assert.True(editor.ResizeView(10, 20, 800, 600));
			editor.SetViewZoom(2.5f);
			Assert.True(editor.SetBGColor(1, 2, 3, 1, 0, 100, 10, 0.5f));
			editor.SetViewOptionSetting(true, false);
			// ResizeView reports true only when both width and height are nonzero.
			Assert.Equal(new uint[] { 10, 20, 800, 600 }, new[] { state.Left, state.Top, state.Width, state.Height });
			Assert.Equal(2.5f, state.Zoom);
			Assert.Equal(new uint[] { 1, 2, 3, 1, 0, 100, 10 }, new[] { state.BGColor, state.GridColor, state.SubGridColor, state.EnableGrid, state.EnableSubGrid, state.GridStep, state.SubGridStep });
			Assert.Equal(0.5f, state.MasterVolume);
			// Boolean options reach the engine as 1 and 0.
			Assert.Equal((1, 0), (state.ReverseY, state.ReverseRot));
		}
	}

	[Fact]
	public void SetsUpPlayback()
	{
		using (ParticleED_Interface editor = new ParticleED_Interface())
		{
			ParticleED.EngineState state = Module1.Engines[^1];
			Assert.True(editor.SetRandomSeed(7));
			editor.SetSoundOnOff(true);
			editor.SetEffectPlayState(false, true, false);
			editor.SetEffectMovingState(1.5f);
			editor.SetEffectRotationState(90f);
			// SoundOn and PlayOn are stored as 1 and 0, while the move and rotate flags stay
			// bools.
			Assert.Equal((7u, 1, 0, true, false), (state.Seed, state.SoundOn, state.PlayOn, state.MoveOn, state.RotateOn));
			Assert.Equal((1.5f, 90f), (state.MovingValue, state.RotationValue));
		}
	}

	[Fact]
	public void DrawsOnlyInASizedViewAndGrowsParticlesOnlyWhilePlaying()
	{
		using (ParticleED_Interface editor = new ParticleED_Interface())
		{
			// A new engine has zero width and height, so drawing returns 0; a zero width with
			// height 600 still gives 0.
			Assert.Equal(0, editor.DrawScreen());
			Assert.False(editor.ResizeView(0, 0, 0, 600));
			Assert.Equal(0, editor.DrawScreen());
			Assert.True(editor.ResizeView(0, 0, 800, 600));
			Assert.Equal(1, editor.DrawScreen());
			// With play off the draw leaves the count at 0; after play is turned on, two draws
			// raise it to 2.
			Assert.Equal(0u, editor.GetOpenedProjectParticleCount());
			editor.SetEffectPlayState(true, false, false);
			editor.DrawScreen();
			Assert.Equal(1, editor.DrawScreen());
			Assert.Equal(2u, editor.GetOpenedProjectParticleCount());
		}
	}

	[Fact]
	public void ReadsAndClearsTheOpenedProject()
	{
		using (ParticleED_Interface editor = new ParticleED_Interface())
		{
			editor.ResizeView(0, 0, 800, 600);
			editor.SetEffectPlayState(true, true, true);
			editor.DrawScreen();
			editor.ClearCurrentParticle_And_Define();
			Assert.Equal(0u, editor.GetOpenedProjectParticleCount());
			editor.DrawScreen();
			// The draw after the clear raises the count to 1, so the first
			// ClearLoadedProjectParamsBuffer returns true and zeroes it, and the second finds
			// nothing and returns false.
			Assert.True(editor.ClearLoadedProjectParamsBuffer());
			Assert.Equal(0u, editor.GetOpenedProjectParticleCount());
			Assert.False(editor.ClearLoadedProjectParamsBuffer());
		}
	}

	[Fact]
	public void CleanupEmptiesTheViewUntilResized()
	{
		using (ParticleED_Interface editor = new ParticleED_Interface())
		{
			editor.ResizeView(0, 0, 800, 600);
			// CleanupResources zeroes width and height, so DrawScreen returns 0 until ResizeView
			// sets a size again.
			editor.CleanupResources();
			Assert.Equal(0, editor.DrawScreen());
			editor.ResizeView(0, 0, 800, 600);
			Assert.Equal(1, editor.DrawScreen());
		}
	}
}
