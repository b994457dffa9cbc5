/*
 * Registers the OneRoofBlock block class and OneRoofEntity block entity class with the game at mod
 * start, on both client and server.
 */
using Vintagestory.API.Common;

namespace oneroof.src
{
    public class OneRoofSystem : ModSystem
    {
        public override void Start(ICoreAPI api)
        {
            base.Start(api);
            api.RegisterBlockClass("OneRoofBlock", typeof(OneRoofBlock));
            api.RegisterBlockEntityClass("OneRoofEntity", typeof(OneRoofEntity));
        }
    }
}
