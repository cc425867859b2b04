/*
 * Holds label strings, each one its field name without the Label suffix inside square brackets,
 * such as [Resource] for ResourceLabel.
 */
namespace Schedules
{
    using System;

    internal struct ObjectLabels
    {
        public static readonly string ResourceLabel = "[Resource]";
        public static readonly string TravelersLabel = "[Travelers]";
        public static readonly string BatchMembersLabel = "[BatchMembers]";
        public static readonly string PopulationLabel = "[Population]";
        public static readonly string DestroyedEntitiesLabel = "[DestroyedEntities]";
        public static readonly string ObjectLabel = "[Object]";
        public static readonly string FlowLabel = "[Flow]";
    }
}
