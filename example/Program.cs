/*
 * Configures one editor's view, background, sound, seed and playback, draws three frames while
 * printing each DrawScreen result and the particle count, then clears the particles and cleans up
 * before the using block disposes the editor.
 */
using System;
using ParticleEDI;

using (ParticleED_Interface editor = new ParticleED_Interface())
{
	editor.ResizeView(0, 0, 800, 600);
	editor.SetBGColor(0xFF202020, 0xFF606060, 0xFF404040, 1, 1, 100, 20, 0.8f);
	editor.SetViewZoom(1.5f);
	editor.SetViewOptionSetting(false, true);
	editor.SetSoundOnOff(true);
	editor.SetRandomSeed(42);
	editor.SetEffectPlayState(true, true, true);
	editor.SetEffectMovingState(2.0f);
	editor.SetEffectRotationState(45.0f);
	for (int frame = 1; frame <= 3; frame++)
	{
		int drawn = editor.DrawScreen();
		Console.WriteLine("frame " + frame + ": DrawScreen " + drawn + ", particles " + editor.GetOpenedProjectParticleCount());
	}
	editor.ClearCurrentParticle_And_Define();
	Console.WriteLine("after clear: particles " + editor.GetOpenedProjectParticleCount());
	editor.CleanupResources();
}
