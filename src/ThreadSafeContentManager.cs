/*
 * Serializes asset loading: every Load call, from any instance, takes the one static lock, so only
 * one base ContentManager load runs at a time in the process.
 */
using System;
using Microsoft.Xna.Framework.Content;

namespace SpaceGame {
    internal class ThreadSafeContentManager : ContentManager {
        private static object loadLock = new object();
        public ThreadSafeContentManager(IServiceProvider serviceProvider) : base(serviceProvider) { }
        public ThreadSafeContentManager(IServiceProvider serviceProvider, string rootDirectory) : base(serviceProvider, rootDirectory) { }
        public override T Load<T>(string assetName) {
            lock (loadLock) {
                return base.Load<T>(assetName);
            }
        }
    }
}
