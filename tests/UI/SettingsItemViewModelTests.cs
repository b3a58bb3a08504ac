/*
 * Checks the change tracking and validation of the department and responsible-user view models.
 * Departments builds one shared collection and passes it by ref to each item it creates; the
 * duplicate-name test relies on each item having that collection. The tests edit items, run
 * ValidateAsync and then read HasErrors, State and IsChanged.
 */
using Welbevik.Archivar.DataExtern.UI.Settings;
using Welbevik.Archivar.DataExtern.Webservice;
using Welbevik.Archivar.Settings.Extern;
using Welbevik.Framework.Collections;
using Welbevik.Framework.UI.MVVM;
using Xunit;

namespace Archivar.Tests.UI;

/// <summary>
/// What the settings dialog's approval tabs rest on: the 002 item view models record a change,
/// validate their attributes and reset on AcceptChanges.
/// </summary>
public class SettingsItemViewModelTests
{
    private static ObservableCollectionNotifying<IDepartmentViewModel> Departments(params string[] names)
    {
        var departments = new ObservableCollectionNotifying<IDepartmentViewModel>();
        foreach (var name in names)
            departments.Add(new DepartmentViewModel(new ResponsibleUserDepartment { Name = name }, ref departments));
        return departments;
    }

    [Fact]
    public void ChangedDepartmentNameIsPendingUntilAccepted()
    {
        var departments = Departments("Einkauf");
        var department = departments[0];
        var changed = new List<string>();
        // The collection relays item property changes with the item as sender, which the
        // Assert.Same inside the handler verifies.
        departments.ItemPropertyChanged += (s, e) => { Assert.Same(department, s); changed.Add(e.PropertyName); };

        department.Name = "Verkauf";

        Assert.True(department.IsChanged);
        Assert.Equal(ChangeState.Modified, department.State);
        Assert.Contains("Name", changed);

        department.AcceptChanges();

        Assert.False(department.IsChanged);
        Assert.Equal(ChangeState.None, department.State);
    }

    [Fact]
    public void AddedEntryStaysAddedWhenEdited()
    {
        // The state is set to Added before editing. A later change must not turn it into Modified,
        // though IsChanged still becomes true.
        var user = new ResponsibleUserViewModel(new ResponsibleUser(), null) { State = ChangeState.Added };

        user.Name = "Anna";

        Assert.Equal(ChangeState.Added, user.State);
        Assert.True(user.IsChanged);
    }

    [Fact]
    public async Task EmptyOrDuplicateDepartmentNameGivesErrors()
    {
        // The first two names differ only by surrounding spaces and both are flagged as
        // duplicates. The empty name is flagged too, and only Verkauf passes.
        var departments = Departments("Einkauf", " Einkauf ", "Verkauf", "");

        foreach (var department in departments)
            await department.ValidateAsync();

        Assert.Equal(new[] { true, true, false, true }, departments.Select(d => d.HasErrors));

        // A deleted duplicate no longer counts; a fixed name clears the error.
        departments[1].State = ChangeState.Deleted;
        departments[3].Name = "Lager";
        await departments[0].ValidateAsync();
        await departments[3].ValidateAsync();

        Assert.False(departments[0].HasErrors);
        Assert.False(departments[3].HasErrors);
    }

    [Fact]
    public async Task ResponsibleUserNeedsNameAndEmail()
    {
        var user = new ResponsibleUserViewModel(new ResponsibleUser { Name = "Anna" }, null);
        // Validation is called through the interface, while the errors are read from the same
        // object through its class.
        IResponsibleUserViewModel item = user;

        await item.ValidateAsync();
        Assert.True(item.HasErrors);
        // With a name but no email, exactly one error is stored under the Email property.
        Assert.Single(user.GetErrors("Email").Cast<string>());

        user.Email = "anna@example.org";
        await item.ValidateAsync();
        Assert.False(item.HasErrors);
    }
}
