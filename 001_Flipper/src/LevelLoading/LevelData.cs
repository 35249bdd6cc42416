/*
 * Holds one level's settings: index, names, soundtrack playlist ids, ambient and intro ids, par
 * time, splash screen and cinematic.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace Flipper.LevelLoading
{
	public struct LevelData
	{
		public int Index;
		public string LevelName;
		public string FileName;
		public List<int> SoundtrackPlayList;
		public int AmbientSfx;
		public int StoryIntro;
		public double ParTime;
		public string SplashScreenName;
		public string CinematicName;
	}
}
