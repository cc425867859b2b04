    /*
     * Converts between two unit-type enums by integer value.
     */
    namespace Support 
    { 
        using System.CodeDom.Compiler; 
        using GalteZa; 
        using Dorvetec; 
        using DorvetecEnums = Dorvetec.DorvetecEnums; 
        internal static class UnitTypeMapper 
        { 
            private const int LastMappedUnitType = 12; 

            public static DorvetecEnums.UnitType ToUnitType(DorvetecUnitType y) 
            { 
                var value = (int)y; 
                // In both directions, values 1 through 12 are cast across directly, assuming both
                // enums number them alike; anything else, including 0, becomes the target's
                // default of 0.
                return value >= 1 && value <= LastMappedUnitType 
                    ? (DorvetecEnums.UnitType)value 
                    : default; 
            } 

            public static DorvetecUnitType ToApiUnitType(DorvetecEnums.UnitType y) 
            { 
                var value = (int)y; 
                return value >= 1 && value <= LastMappedUnitType 
                    ? (DorvetecUnitType)value 
                    : default; 
            } 
        } 
    } 
