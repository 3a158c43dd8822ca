/*
 * News and alert enums; the Dto variants pin explicit numeric values starting at 0.
 */
namespace GameLauncher.Models.News;

public enum AlertType
{
    ANNOUNCEMENT, ALERT, CRITICAL
}

public enum AlertTypeDto
{
    ANNOUNCEMENT = 0,
    ALERT = 1,
    CRITICAL = 2
}

public enum NewsTypeDto
{
    UNASSIGNED = 0,
    APP = 1,
    LAUNCHER = 2
}

public enum NewsStatusDto
{
    DRAFT = 0,
    READY = 1,
    ARCHIVED = 2
}
