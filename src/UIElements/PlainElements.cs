/*
 * Empty WinForms controls and simple interface implementations that ObjectFactory returns. The
 * controls inherit Panel or Label, so they can be placed like any other control. PrintModel's
 * constructor accepts its parts but stores none of them.
 */
using System.Windows.Forms;
using TestdocViewer.Contracts;

namespace TestdocViewer.UIElements
{
    // The parts of the viewer that no file gives a behaviour: each is the plainest class that
    // fits its callers.

    public class ChartMatrix : Panel
    {
    }

    public class ChartGraph : Panel
    {
    }

    public class QueryPanel : Panel
    {
    }

    public class SearchPanel : Panel
    {
    }

    public class MachineParamPanel : Panel
    {
    }

    /// <summary>
    /// It is both a control and an ILayerPanelCollection, so the same object can be placed in a
    /// form and passed where the interface is expected.
    /// </summary>
    public class LayerPanelCollection : Panel, ILayerPanelCollection
    {
    }

    public class MarkedRegionsLabel : Label
    {
    }

    public class DrawPrintElement : IDrawPrintElement
    {
    }

    public class PrintModel : IPrintModel
    {
        public PrintModel(IApplicationService appService, IConfiguration configuration, ILanguageReader languageReader,
            IDrawPrintElement drawElement, ILayerPanelCollection layerCollection, Control userInfoPanels,
            Control chartMatrix, Control chartGraph)
        {
        }
    }

    public class ProfileEditor : IProfileEditor
    {
        /// <summary>
        /// An auto-property meets the set-only ViewParentHandle of the interface and keeps the
        /// value.
        /// </summary>
        public Form ViewParentHandle { get; set; }
    }

    public class CalibrationDialog : ICalibrationDialog
    {
        public Form ViewParentHandle { get; set; }
    }
}
