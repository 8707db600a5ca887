/*
 * Contract for showing one test setup's details: every detail field, including limits and run
 * flags, is a settable string, next to the SelectedTestSetup object, a Refresh returning a Task
 * and a CancelCommand.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using LANLADOR.AppShell.DAL.DataStorage;
using GalaSoft.MvvmLight.Command;

namespace LANLADOR.AppShell.ViewModels.Interfaces
{
    public interface ITestSetupsDetailsViewModel : IBaseViewModel
    {
        string Title { get; set; }
        string PairMode { get; set; }
        string EfiRule { get; set; }
        string EfiEnd { get; set; }
        
        string TestSetupName { get; set; }
        string FiberMode { get; set; }
        string TestType { get; set; }
        string TestDirection { get; set; }
        string TestMethod { get; set; }
        string LoopSize { get; set; }
        //Loss Test Details
        string IsRunLossTest { get; set; }
        string TestLimit { get; set; }
        //ORL Test Details
        string IsRunORLTest { get; set; }
        string ORLTestLimit { get; set; }
        //Common
        string Description { get; set; }
        Task Refresh();
        TestSetupBase SelectedTestSetup { get; set; }
        ICommand CancelCommand { get; set; }
    }
}
