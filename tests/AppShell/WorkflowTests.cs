/*
 * Runs the AppShell's business models and view models against an AppShellDatabase, which supplies
 * every dependency through Get<T>() and is disposed at the end of each test. The tests cover
 * projects, fiber groups and their test setup links, custom limits, the test setup list, and the
 * drawer's Remote Mode entry. Records that a test needs are inserted through the repositories
 * first, and view models receive null for the dependencies the test does not exercise.
 * ApplicationConstants.SelectedOrganizationId is static: one test sets it, and others read it so
 * their records belong to the selected organization.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.BusinessModels.Interfaces;
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.DAL.Interfaces;
using LANLADOR.AppShell.DAL.Interfaces.Repositories;
using LANLADOR.AppShell.Kernel.AppCore.Resources;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.ViewModels;
using LANLADOR.AppShell.ViewModels.Interfaces;
using Xunit;

namespace Gemini.Tests.AppShell
{
    /// <summary>
    /// The shared "AppShell" collection keeps these tests from running in parallel with the other
    /// AppShell classes, which matters because they share static state.
    /// </summary>
    [Collection("AppShell")]
    public class WorkflowTests
    {
        [Fact]
        public async Task ProjectIsCreatedEditedFoundAndDeleted()
        {
            using (var db = new AppShellDatabase())
            {
                var create = db.Get<IProjectCreateEditBusinessModel>();
                var list = db.Get<IProjectListBusinessModel>();
                // CreateProject returns the saved project, and that object is renamed and updated
                // below.
                var main = await create.CreateProject(new Project { Name = "Main Run" });
                await create.CreateProject(new Project { Name = "Backbone" });

                main.Name = "Main Fiber Run";
                await create.UpdateProject(main);

                var viewModel = new ProjectListViewModel(null, list, db.Get<ILogger>(), null, null, db.Get<IMessenger>());
                // The projects are loaded before SearchText is set, so the filter applies to the
                // loaded list.
                await viewModel.RefreshInternal();
                // "FIB" in upper case matches "Main Fiber Run" but not "Backbone", so the search
                // ignores case.
                viewModel.SearchText = "FIB";
                Assert.Equal(new[] { "Main Fiber Run" }, viewModel.Projects.Select(p => p.Name));
                Assert.True(viewModel.Projects.Single().Local);

                // DeleteProject reports success, and only the other project is left in the list.
                Assert.True(await list.DeleteProject(main));
                Assert.Equal(new[] { "Backbone" }, (await list.GetProjectList()).Select(p => p.Name));
            }
        }

        [Fact]
        public async Task ProjectCreatedWithNoOrganizationSelectedIsListed()
        {
            using (var db = new AppShellDatabase())
            {
                // As sign-out leaves the selection.
                ApplicationConstants.SelectedOrganizationId = string.Empty;
                // With an empty organization id, the project must still come back from
                // GetProjectList.
                await db.Get<IProjectCreateEditBusinessModel>().CreateProject(new Project { Name = "Offline Run" });

                Assert.Equal(new[] { "Offline Run" }, (await db.Get<IProjectListBusinessModel>().GetProjectList()).Select(p => p.Name));
            }
        }

        [Fact]
        public async Task FiberGroupIsCreatedEditedFoundAndDeleted()
        {
            using (var db = new AppShellDatabase())
            {
                // The project is created first because each fiber group refers to it through
                // ProjectUid.
                var project = await db.Get<IProjectCreateEditBusinessModel>().CreateProject(new Project { Name = "Campus" });
                var create = db.Get<IFiberGroupCreateBusinessModel>();
                var list = db.Get<IFiberGroupsListBusinessModel>();

                var feeder = await create.CreateFiberGroup(new FiberGroup { ProjectUid = project.Id, Name = "North Feeder", StartFiber = 1, FiberCount = 12 });
                await create.CreateFiberGroup(new FiberGroup { ProjectUid = project.Id, Name = "Riser", StartFiber = 1, FiberCount = 24 });
                // A group created without a polarity gets PolarityType.NONE.
                Assert.Equal(PolarityType.NONE.Id, feeder.PolarityTypeId);
                // The project's ProgressTotal is the sum of its groups' fiber counts: 12 + 24 =
                // 36.
                Assert.Equal(36, (await db.Get<IDalManager>().GetAsync<Project>(project.Id)).ProgressTotal);

                feeder.FiberCount = 6;
                await create.UpdateFiberGroup(feeder);
                // With StartFiber 1 and FiberCount 6, EndFiber comes out as 1 + 6 - 1 = 6.
                Assert.Equal(6, (await list.GetFiberGroupDetails(feeder.Id)).EndFiber);

                // CurrentProject picks whose fiber groups the view model loads.
                var viewModel = new FiberGroupsListViewModel(null, list, db.Get<ILogger>(), null, null, db.Get<IMessenger>()) { CurrentProject = project };
                await viewModel.RefreshInternal();
                // "fee" matches "North Feeder" only, regardless of case.
                viewModel.SearchText = "fee";
                Assert.Equal(new[] { "North Feeder" }, viewModel.FiberGroups.Select(g => g.Name));

                Assert.True(await list.DeleteFiberGroup(feeder));
                Assert.Equal(new[] { "Riser" }, (await list.GetFiberGroupList(project)).Select(g => g.Name));
            }
        }

        [Fact]
        public async Task FiberGroupEditKeepsOneLinkForTheNewlyChosenTestSetup()
        {
            using (var db = new AppShellDatabase())
            {
                // The setups are stored under the selected organization, so the fiber group's
                // choice lists them.
                var organization = ApplicationConstants.SelectedOrganizationId;
                // The test type goes in before the setups that refer to it through TestTypeId.
                await db.Get<ITestTypeRepository>().InsertAsync(new TestType("olts", "OLTS"));
                await db.Get<ITestSetupRepository>().InsertAsync(new TestSetupBase { Id = "tier1", Name = "Tier 1", TestTypeId = "olts", OrganizationId = organization });
                await db.Get<ITestSetupRepository>().InsertAsync(new TestSetupBase { Id = "tier2", Name = "Tier 2", TestTypeId = "olts", OrganizationId = organization });
                var project = await db.Get<IProjectCreateEditBusinessModel>().CreateProject(new Project { Name = "Campus" });
                var create = db.Get<IFiberGroupCreateBusinessModel>();

                // A new instance comes with exactly one test setup choice. Single below fails if
                // there are more.
                var group = await create.GetFiberGroupInstance();
                group.ProjectUid = project.Id;
                group.Name = "Riser";
                group.StartFiber = 1;
                group.FiberCount = 12;
                var choice = group.FiberGroupTestSetups.Single();
                choice.TestSetup = choice.TestSetups.Single(s => s.Id == "tier1");
                await create.CreateFiberGroup(group);

                // The group is loaded again by its id, so the edit starts from the link stored in
                // the database.
                var edited = await create.GetFiberGroupInstance(group.Id);
                choice = edited.FiberGroupTestSetups.Single();
                choice.TestSetup = choice.TestSetups.Single(s => s.Id == "tier2");
                await create.UpdateFiberGroup(edited);

                var links = await db.Get<IFiberGroupTestSetupRepository>().GetAsync(e => e.FiberGroupId == group.Id);
                // After the update exactly one link remains, and it points to the new setup.
                Assert.Equal(new[] { "tier2" }, links.Select(l => l.TestSetupId));
            }
        }

        [Fact]
        public async Task CustomLimitIsCreatedAndOneWithoutNameRefused()
        {
            using (var db = new AppShellDatabase())
            {
                var fiberType = new FiberType("sm-g652", "G.652 singlemode", FiberMode.SINGLEMODE);
                await db.Get<IFiberTypeRepository>().InsertAsync(fiberType);
                var limits = db.Get<ILimitListBusinessModel>();
                // The view model gets the database's toast service, and db.Toasts records each
                // message it shows.
                var viewModel = new LimitCreateViewModel(null, db.Get<IToastNotificationService>(), db.Get<ILimitCreateBusinessModel>(), db.Get<ILogger>());

                // Without a name, the command shows the name toast and creates nothing.
                viewModel.CreateCommand.Execute(null);
                Assert.Equal(new[] { Translations.LimitCreatePage_ToastMessageName }, db.Toasts);

                viewModel.LimitName = "Campus 1310";
                viewModel.SelectedFiberType = fiberType;
                // MaxLength is given as text and comes back as the number 2000.
                viewModel.MaxLength = "2000";
                viewModel.CreateCommand.Execute(null);
                // The create command finishes later, so the list is polled until the limit shows
                // up.
                await AppShellDatabase.Until(async () => (await limits.GetLimitList()).Count > 0);

                var limit = (await limits.GetLimitList()).Single();
                Assert.Equal("Campus 1310", limit.Name);
                Assert.True(limit.IsCustomTestLimit);
                Assert.Equal("sm-g652", limit.FiberTypeId);
                Assert.Equal(2000, limit.MaxLength);
                // The limit takes the currently selected organization.
                Assert.Equal(ApplicationConstants.SelectedOrganizationId, limit.OrganizationId);
            }
        }

        [Fact]
        public async Task TestSetupListHoldsTheOrganizationsLiveSetups()
        {
            using (var db = new AppShellDatabase())
            {
                var repository = db.Get<ITestSetupRepository>();
                var organization = ApplicationConstants.SelectedOrganizationId;
                // Of the three setups, only "a" is live in the selected organization: "b" is
                // archived, and "c" belongs to another organization.
                await repository.InsertAsync(new TestSetupBase { Id = "a", Name = "OLTS tier 1", OrganizationId = organization, FiberModeId = FiberMode.SINGLEMODE.Id });
                await repository.InsertAsync(new TestSetupBase { Id = "b", Name = "Old", OrganizationId = organization, Archived = true });
                await repository.InsertAsync(new TestSetupBase { Id = "c", Name = "Theirs", OrganizationId = "org-north" });
                var list = db.Get<ITestSetupsListBusinessModel>();

                var setups = await list.GetTestSetupList();
                Assert.Equal(new[] { "OLTS tier 1" }, setups.Select(s => s.Name));

                // Deleting marks the setup as Deleted instead of removing it, so it drops out of
                // the list but can still be read from the repository.
                Assert.True(await list.DeleteTestSetup(setups[0]));
                Assert.Empty(await list.GetTestSetupList());
                Assert.True((await repository.GetAsync("a")).Deleted);
            }
        }

        [Fact]
        public async Task DrawersRemoteModeEntryRunsItsQuickApp()
        {
            using (var db = new AppShellDatabase())
            {
                var opened = new List<string>();
                var home = new HomeComponentViewModel();
                // The Remote Mode item is added under Quick Apps on the home component, and its
                // command records that it ran.
                home.AddItem(Translations.Text_QuickApps, new MenuItem { Name = Translations.DrawerMenu_RemoteMode, Command = new Xamarin.Forms.Command(() => opened.Add("Remote Mode")) });
                var drawer = new DrawerComponentViewModel();
                // Building the drawer page view model fills drawer.Menus. The view model itself is
                // not kept.
                new AppShell2DrawerPageViewModel(System.Reflection.DispatchProxy.Create<INavigationService, Navigation>(), new Home { HomeComponentVM = home }, drawer, null, db.Get<ILogger>(), new Messenger());

                drawer.Menus.Single(m => m.MenuTitle == Translations.DrawerMenu_RemoteMode).OnTapped();
                // The tap may run the quick app's command later, so the list is polled.
                await AppShellDatabase.Until(() => Task.FromResult(opened.Count > 0));

                Assert.Equal(new[] { "Remote Mode" }, opened);
            }
        }

        /// <summary>
        /// Of the home page view model, only HomeComponentVM is given a value.
        /// </summary>
        private class Home : IAppShell2HomePageViewModel
        {
            public IHomeComponentViewModel HomeComponentVM { get; set; }
            public System.Windows.Input.ICommand SetupHomePage { get; set; }
            public System.Windows.Input.ICommand MenuClickedCommand { get; set; }
        }

        /// <summary>Navigation that goes nowhere: each call is done at once.</summary>
        public class Navigation : System.Reflection.DispatchProxy
        {
            /// <summary>
            /// Every call on the proxy ends at once: methods returning Task get a completed task,
            /// those returning bool get false, and all others get null.
            /// </summary>
            protected override object Invoke(System.Reflection.MethodInfo method, object[] args) =>
                method.ReturnType == typeof(Task) ? Task.CompletedTask : method.ReturnType == typeof(bool) ? (object)false : null;
        }
    }
}
