// Stand-in for the promotion web service, written for this project: the contents of its data file.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace PromotServer
{
    /// <summary>
    /// The data file: resource types with their placeholder image, publishers and games. Answers
    /// are computed from it; it holds no answers itself.
    /// </summary>
    public class PromotData
    {
        public List<ResourceTypeData> resource_types = new List<ResourceTypeData>();
        public List<PublisherData> publishers = new List<PublisherData>();
        public List<GameData> games = new List<GameData>();

        public static PromotData Load(string path)
        {
            JsonSerializerOptions options = new JsonSerializerOptions
            {
                IncludeFields = true,
                ReadCommentHandling = JsonCommentHandling.Skip,
                AllowTrailingCommas = true,
            };
            return JsonSerializer.Deserialize<PromotData>(File.ReadAllText(path), options);
        }

        public GameData FindGame(string bundle)
        {
            return games.Find(g => g.bundle == bundle);
        }

        public PublisherData FindPublisher(string name)
        {
            return publishers.Find(p => p.name == name);
        }
    }

    /// <summary>
    /// A resource type (0 Icon, 1 InterstitialHouseAd, 2 RectangleHouseAd, 3 FullScreenHouseAd)
    /// and the image file in the images folder that every resource of that type points at.
    /// </summary>
    public class ResourceTypeData
    {
        public int type;
        public string name;
        public string file;
    }

    public class PublisherData
    {
        public string name;
        public string android_account_url;
        public string ios_account_url;
    }

    public class GameData
    {
        public string bundle;
        public string game_id;
        public string name;
        public string publisher;
        /// <summary>"" for a free game.</summary>
        public string price;
        public string install;
        public double rating_value;
        public long rating_count;
        public bool interstitial;
        public bool promoted;
        public bool allow_promote_others;
        public string android_url;
        public string ios_url;
        /// <summary>Resource type (as text) to resource id.</summary>
        public Dictionary<string, string> resources = new Dictionary<string, string>();
    }
}
