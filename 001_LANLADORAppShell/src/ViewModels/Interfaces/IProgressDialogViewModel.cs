/*
 * Contract for a progress dialog view model. It offers a simple title-and-message dialog and a
 * detailed one with optional percent display, four positioned messages and a settable maximum,
 * plus cancel, reset and incremental progress.
 */
using System;
using System.Threading.Tasks;
namespace LANLADOR.AppShell.ViewModels.Interfaces
{ 
    public interface IProgressDialogViewModel
    {
		//String message ile kullanılacak
        Task ShowDialog(string title, string message, bool showCancelButton = false, Action cancelAction = null);

		/// <summary>
		/// Every parameter has a default, so a call with no arguments shows percent complete with
		/// empty texts, no cancel button and a maximum of 100.
		/// </summary>
		Task ShowDialog(bool showPercentComplete = true, string title = "",
						string messageLeft = "", string messageRight = "",
                        string messageAbove = "", string messageBelow = "",
						bool showCancelButton = false, Action cancelAction = null,
						int progressMax = 100);
        Task Cancel();

        bool BackButtonEnabled { get; set; }
        void ApplyProgress(int progressIncrement);
        void Reset();
  
        string WindowTitle { get; set; }
        string ProgressMessageLeft { get; set; }
        string ProgressMessageRight { get; set; }
        string ProgressMessageAbove { get; set; }
        string ProgressMessageBelow { get; set; }
        
        bool ShowPercentComplete { get; set; }
        int ProgressMax { get; set; }
    }
}
