/*
 * Names the string keys used for project metadata entries such as name, model, author, run and
 * date range, and time scale. The fields are static, so no instance is needed.
 */
namespace Scheduling {
    internal struct ProjectMetadataKeys {
        public static readonly string    ProjectNameKey         = "ProjectName";
        public static readonly string    ModelNameKey           = "ModelName";
        public static readonly string    AuthorKey              = "Author";
        public static readonly string    RunDateKey             = "RunDate";
        public static readonly string    StartDateKey         = "StartDate";
        public static readonly string    EndDateKey           = "EndDate";
        public static readonly string    TimeScaleValueKey      = "TimeScaleValue";
        public static readonly string    TimeScaleLabelKey      = "TimeScaleLabel";
    }
}
