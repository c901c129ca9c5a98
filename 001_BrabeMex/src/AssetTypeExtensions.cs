/*
 * Maps an asset type string to its lesson-plan category through an extension call such as
 * type.GetCategory(); several type strings share a category, and any unmatched value, null
 * included, becomes Other.
 */
using static NexusAssignmentManager.NexusAssignment;

public static class AssetTypeExtensions
{
    public static LessonPlanItem.AssetCategory GetCategory(this string type)
    {
        return type switch
        {
            "module" or "creator_space" => LessonPlanItem.AssetCategory.Module,
            "spawnable" => LessonPlanItem.AssetCategory.Spawnable,
            "video_360" or "video_2d" => LessonPlanItem.AssetCategory.Video,
            "ai_lesson" => LessonPlanItem.AssetCategory.AILesson,
            "user_files_quiz" or "user_files_layout" => LessonPlanItem.AssetCategory.UserFile,
            "layout" => LessonPlanItem.AssetCategory.LibraryLayout,
            _ => LessonPlanItem.AssetCategory.Other
        };  
    }
}
