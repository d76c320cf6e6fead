using Selmelio.Core;
using Newtonsoft.Json;

namespace Selmelio.Module.Search
{
    /// <summary>
    /// A relevance band and a score that orders items inside one band: the higher the score, the
    /// closer the match.
    /// </summary>
    public class RelevanceScore : iSerializable
    {
        public RelevanceScore() { }

        public RelevanceScore(Relevance relevance, double score)
        {
            Relevance = relevance;
            Score = score;
        }

        /// <summary>
        /// No match at all.
        /// </summary>
        public static RelevanceScore None => new RelevanceScore(Relevance.None, 0);

        [JsonProperty("relevance")] public Relevance Relevance { get; set; }

        [JsonProperty("score")] public double Score { get; set; }

        public override string ToString()
        {
            return $"{Relevance} ({Score})";
        }
    }
}
