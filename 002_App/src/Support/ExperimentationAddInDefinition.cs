/*
 * Describes an add-in to its host: name, description and icon come from AddInInfo, and the ID is a
 * fixed GUID. Each CreateExperimentationAddIn call builds an ExperimentAddIn around the given
 * experiment and the service container. One license manager is kept in a static field, built on
 * first use and shut down by Dispose.
 */
namespace Support 
{ 
    using System; 
    using System.CodeDom.Compiler; 
    using System.Diagnostics; 
    using GalteZa.Extensions; 
    internal class ExperimentationAddInDefinition : IExperimentationAddInDefinition, IDisposable 
    { 
        private readonly static Guid AddInId = new Guid("{8a14cfc5-581c-46db-b63e-31bdaa98dcb0}"); 
        private readonly Constraints.ServiceContainer services; 
        private static Expressions2.ILicenseManager licenseManager; 
        public ExperimentationAddInDefinition(Constraints.ServiceContainer y) 
        { 
            this.services = y; 
        } 

        public string Name 
        { 
            get { return AddInInfo.AddInName; } 
        } 

        public string Description 
        { 
            get { return AddInInfo.AddInDescription; } 
        } 

        public System.Drawing.Image Icon 
        { 
            get { return AddInInfo.AddInIcon; } 
        } 

        public Guid UniqueID 
        { 
            get { return AddInId; } 
        } 

        public IExperimentationAddIn CreateExperimentationAddIn(GalteZa.IExperiment y) 
        { 
            // Passing a delegate rather than the manager defers license setup until the add-in
            // first asks for it.
            return new ExperimentAddIn(y, 
                () => LicenseManager, 
                this.services 
            ); 
        } 

        private static Expressions2.ILicenseManager LicenseManager 
        { 
            get 
            { 
                // The field is static, so the manager is created once per process and shared by
                // every instance and every add-in created here.
                if (licenseManager == null) 
                { 
                    licenseManager = new LicenseSource("Dorvetec", 
                        "q", 
                        null, 
                        null, 
                        null, 
                        null, 
                        Process.GetCurrentProcess().MainModule.FileName, 
                        false, 
                        null, 
                        null 
                    ); 
                } 

                return licenseManager; 
            } 
        } 

        public void Dispose() 
        { 
            // Because the manager is static, disposing any instance shuts licensing down for all
            // of them; clearing the field lets a later access build a fresh one.
            if (licenseManager != null) 
            { 
                licenseManager.ShutdownLicensing(); 
                licenseManager = null; 
            } 
        } 
    } 
} 
