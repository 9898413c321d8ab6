/*
 * A SpiderBase that only sets LaunchId from its constructor argument.
 */
namespace EvdeVel.Spider
{
    public class LegacySpider : SpiderBase
    {
        public LegacySpider(int launchId)
        {
            this.LaunchId = launchId;
        }
    }
}
