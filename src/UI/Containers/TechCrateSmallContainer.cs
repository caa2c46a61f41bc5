/*
 * Container configured by the name "Small Tech Crate". It adds no behaviour of its own beyond the
 * base Container.
 */
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Containers;
using SpaceGame.Items;
using SpaceGame.Entities.Items.Materials;
using SpaceGame.Effects;
using SpaceGame.Effects.AnimatedSpriteFX;
using SpaceGame.Entities.Items;
using SpaceGame.Entities;
using SpaceGame.Particles.Gibs;
using SpaceGame.Types;


namespace SpaceGame.UI.Containers
{
	class TechCrateSmallContainer : Container
	{
		static private string configName = "Small Tech Crate";
		
		public TechCrateSmallContainer ( int posX, int posY ) : base( posX, posY, configName )
		{	
			
		}

	}
}
