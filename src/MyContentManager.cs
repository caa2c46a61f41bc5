using System;
using Microsoft.Xna.Framework.Content;

namespace SpaceGame
{
    /// <summary>
    /// Content manager of its own, apart from the game's, rooted where the game's content is.
    /// </summary>
    internal class MyContentManager : ContentManager
    {
        public MyContentManager(IServiceProvider serviceProvider, string rootDirectory)
            : base(serviceProvider, rootDirectory)
        {
        }
    }
}
