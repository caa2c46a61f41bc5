using System;
using Microsoft.Xna.Framework.Content;

namespace SpaceGame
{
    /// <summary>
    /// Content manager of its own, apart from the game's, rooted where the game's content is. It
    /// keeps nothing: every Load reads the asset anew, so each caller gets an instance of its own.
    /// </summary>
    internal class MyContentManager : ContentManager
    {
        public MyContentManager(IServiceProvider serviceProvider, string rootDirectory)
            : base(serviceProvider, rootDirectory)
        {
        }

        public override T Load<T>(string assetName)
        {
            return ReadAsset<T>(assetName, null);
        }
    }
}
