/*
 * An immutable redirect target that holds either a station, with locationType Station and a null
 * target, or a transfer node, with locationType Node and a null station.
 */
namespace Localization
{
    internal struct StationRedirect
    {
        public readonly Dorvetec.DorvetecEnums.StationRedirectLocationType locationType;
        public readonly Definitions.Station2 station;
        public readonly Nodes.TransferNode target;
        /// <summary>
        /// Empty uses the enum's default value and leaves both references null; the private
        /// constructor is used only for this field.
        /// </summary>
        public static readonly StationRedirect Empty = new StationRedirect(default(Dorvetec.DorvetecEnums.StationRedirectLocationType), (Definitions.Station2) null, (Nodes.TransferNode) null);

        public StationRedirect(Definitions.Station2 station)
        {
            this.locationType = Dorvetec.DorvetecEnums.StationRedirectLocationType.Station;
            this.station = station;
            this.target = (Nodes.TransferNode) null;
        }

        public StationRedirect(Nodes.TransferNode target)
        {
            this.locationType = Dorvetec.DorvetecEnums.StationRedirectLocationType.Node;
            this.station = (Definitions.Station2) null;
            this.target = target;
        }

        private StationRedirect(
          Dorvetec.DorvetecEnums.StationRedirectLocationType locationType,
          Definitions.Station2 station,
          Nodes.TransferNode target)
        {
            this.locationType = locationType;
            this.station = station;
            this.target = target;
        }
    }
}
