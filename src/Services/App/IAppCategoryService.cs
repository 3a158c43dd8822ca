/*
 * Contract for selecting a game category and filtering by search text, which defaults to empty.
 */
using GameLauncher.Models.Patcher;

namespace GameLauncher.Services.App;

public interface IAppCategoryService
{
    Category SelectedCategory { get; }
    void SelectCategory(Category category);
    void UpdateLabelCategory();
    void SearchFieldTextChanged(string searchText = "");
}
