// Stand-in for the app's REST servers (stubs/WelrazoServer): the loops it serves, read once from a
// folder of loop files and their metadata.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ApiClient.DTO.WelrazoLoops.Config;
using ApiClient.DTO.WelrazoLoops.Metadata;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelrazoServer
{
    /// <summary>
    /// One loop: its metadata and the audio file behind its first binary file id.
    /// </summary>
    public class LoopEntry
    {
        public LoopDetailsDTO Details { get; set; }

        public List<TagDTO> Tags { get; set; }

        public string AudioFilePath { get; set; }
    }


    /// <summary>
    /// Reads a folder in which each loop is an audio file ("name.mp3") beside its metadata
    /// ("name.json": a LoopDetailsDTO with its "Tags" as TagDTOs, whose ids become TagIds, and
    /// "BinaryFileIds" naming the audio file), plus "priceTiers.json" (a list of
    /// PriceTierInfoDTO; without it only tier 0, free, exists).
    /// </summary>
    public class LoopLibrary
    {
        #region properties

        public List<LoopEntry> Loops { get; } = new List<LoopEntry>();

        public List<PriceTierInfoDTO> PriceTiers { get; } = new List<PriceTierInfoDTO>();

        /// <summary>
        /// Every loop's tags once, in display order.
        /// </summary>
        public List<TagDTO> Tags => Loops
            .SelectMany(loop => loop.Tags)
            .GroupBy(tag => tag.Id)
            .Select(group => group.First())
            .OrderBy(tag => tag.DisplayOrder)
            .ToList();

        #endregion


        #region construction

        public LoopLibrary(string folder)
        {
            if (!Directory.Exists(folder))
            {
                PriceTiers.Add(new PriceTierInfoDTO { PriceTier = 0 });
                return;
            }

            foreach (string metadataPath in Directory.GetFiles(folder, "*.json").OrderBy(path => path, StringComparer.Ordinal))
            {
                if (Path.GetFileName(metadataPath) == "priceTiers.json")
                {
                    PriceTiers.AddRange(JsonConvert.DeserializeObject<List<PriceTierInfoDTO>>(File.ReadAllText(metadataPath)));
                    continue;
                }

                JObject metadata = JObject.Parse(File.ReadAllText(metadataPath));
                var details = metadata.ToObject<LoopDetailsDTO>();
                List<TagDTO> tags = metadata["Tags"]?.ToObject<List<TagDTO>>() ?? new List<TagDTO>();
                details.TagIds = tags.Select(tag => tag.Id).ToArray();

                string baseName = Path.GetFileNameWithoutExtension(metadataPath);
                string audioFilePath = Directory.GetFiles(folder, baseName + ".*")
                    .FirstOrDefault(path => !path.EndsWith(".json", StringComparison.OrdinalIgnoreCase));

                Loops.Add(new LoopEntry { Details = details, Tags = tags, AudioFilePath = audioFilePath });
            }

            if (PriceTiers.Count == 0)
            {
                PriceTiers.Add(new PriceTierInfoDTO { PriceTier = 0 });
            }
        }

        #endregion


        #region queries

        /// <summary>
        /// Newest first; the name matches as a case-insensitive part, and a loop must carry every
        /// tag asked for.
        /// </summary>
        public List<LoopEntry> Find(string name, IReadOnlyCollection<Guid> tagIds, int skip, int take)
        {
            return Loops
                .Where(loop => string.IsNullOrEmpty(name) || (loop.Details.Name ?? "").Contains(name, StringComparison.OrdinalIgnoreCase))
                .Where(loop => tagIds.All(tagId => loop.Details.TagIds.Contains(tagId)))
                .OrderByDescending(loop => loop.Details.CreationDate)
                .ThenBy(loop => loop.Details.Name, StringComparer.Ordinal)
                .Skip(skip)
                .Take(take)
                .ToList();
        }

        public LoopEntry FindByBinaryFileId(Guid fileId)
        {
            return Loops.FirstOrDefault(loop => loop.AudioFilePath != null
                && loop.Details.BinaryFileIds != null && loop.Details.BinaryFileIds.Length > 0
                && loop.Details.BinaryFileIds[0] == fileId);
        }

        /// <summary>
        /// The header of a loop, with the description in the language asked for ("EN", "PL", ...;
        /// English when that one is missing).
        /// </summary>
        public static LoopHeaderDTO HeaderOf(LoopDetailsDTO details, string lang)
        {
            return new LoopHeaderDTO
            {
                Id = details.Id,
                CreationDate = details.CreationDate,
                ShareId = details.ShareId,
                Name = details.Name,
                PriceTier = details.PriceTier,
                CalculatedLengthSeconds = details.CalculatedLengthSeconds,
                FirstSequenceTempo = details.MetronomeConfiguration?.MetronomeSequences?
                    .OrderBy(sequence => sequence.SequencePosition).FirstOrDefault()?.Tempo ?? 0,
                Description = DescriptionOf(details.Descriptions, lang),
                TagIds = details.TagIds,
                LoopVendorDisplayName = details.LoopVendorDisplayName
            };
        }

        static string DescriptionOf(LoopDescriptionsDTO descriptions, string lang)
        {
            if (descriptions == null)
            {
                return null;
            }

            string description = (lang ?? "").ToUpperInvariant() switch
            {
                "PL" => descriptions.PolishDescription,
                "DE" => descriptions.GermanDescription,
                "FR" => descriptions.FrenchDescription,
                "ES" => descriptions.SpanishDescription,
                "IT" => descriptions.ItalianDescription,
                "PT" => descriptions.PortugueseDescription,
                "RU" => descriptions.RussianDescription,
                _ => descriptions.EnglishDescription
            };

            return string.IsNullOrEmpty(description) ? descriptions.EnglishDescription : description;
        }

        #endregion
    }
}
