/*
 * Contract for report pages: view model, setup, report output, selection handling, name and ID.
 */
namespace FenteRo
{
    public interface IReportPageBase
    {
        ReportPageViewModel GetViewModel();
        void Initialize();
        void DoReport(bool bPreview);
        void DoReport(string reportId, string strTemplate);
        void OnSelected();
        string GetName();
        string GetId();
    }
}
