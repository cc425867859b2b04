namespace Dorvetec
{
#nullable enable

  /// <summary>
  /// Builds ten extension sets from the same paths, log and context, and registers each one with
  /// appContext.
  /// </summary>
  public class UserDefinedLoader
  {

    public static void LoadExtensionsFrom
    (                              string[] paths,
                 IDiagnosticsLog log,
                   IApplicationContext appContext,
                                   GalteZa.Extensions.IExperimentationAddInDefinition addInDefinition
    )
    {
      // Each set is registered before the next one is built, so every constructor runs after all
      // earlier registrations. Only the sixth set receives addInDefinition.
      FirstExtensionSet first = new FirstExtensionSet( paths, log, appContext);
      FirstExtensionSetRegistration.Register( appContext, first);
      SecondExtensionSet second = new SecondExtensionSet( paths, log, appContext);
      SecondExtensionSetRegistration.Register( appContext, second);
      ThirdExtensionSet third = new ThirdExtensionSet( paths, log, appContext);
      ThirdExtensionSetRegistration.Register( appContext, third);
      FourthExtensionSet fourth = new FourthExtensionSet( paths, log, appContext);
      FourthExtensionSetRegistration.Register( appContext, fourth);
      FifthExtensionSet fifth = new FifthExtensionSet( paths, log, appContext);
      FifthExtensionSetRegistration.Register( appContext, fifth);
      SixthExtensionSet sixth = new SixthExtensionSet( paths, log, appContext, addInDefinition);
      SixthExtensionSetRegistration.Register( appContext, sixth);
      SeventhExtensionSet seventh = new SeventhExtensionSet( paths, log, appContext);
      SeventhExtensionSetRegistration.Register( appContext, seventh);
      EighthExtensionSet eighth = new EighthExtensionSet( paths, log, appContext);
      EighthExtensionSetRegistration.Register( appContext, eighth);
      NinthExtensionSet ninth = new NinthExtensionSet( paths, log, appContext);
      NinthExtensionSetRegistration.Register( appContext, ninth);
      TenthExtensionSet tenth = new TenthExtensionSet( paths, log, appContext);
      TenthExtensionSetRegistration.Register( appContext, tenth);
    }
  }

#nullable restore
}
