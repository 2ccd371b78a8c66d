/*
 * Extends Window with AdattaASchermo, which registers a Loaded handler. The handler shrinks the
 * window to the screen's work area minus a 24-pixel margin and moves it back inside. When the
 * window is too tall, its content is wrapped in a vertical ScrollViewer before the height is
 * reduced.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZalbeZo.Services;

/// <summary>Estensioni per le finestre: adatta l'altezza all'area utile dello schermo ed evita di uscire dai bordi.</summary>
public static class FinestraEstensioni
{
    /// <summary>
    /// Impedisce alla finestra di fuoriuscire dallo schermo: se è più alta dell'area di lavoro, fa comparire una
    /// barra di scorrimento verticale e limita l'altezza; comunque non esce mai dai bordi dello schermo.
    /// </summary>
    public static void AdattaASchermo(this Window finestra)
    {
        finestra.Loaded += (_, _) =>
        {
            var work = SystemParameters.WorkArea;

            if (finestra.Height > work.Height - 24)
            {
                if (finestra.Content is UIElement vecchioContenuto and not ScrollViewer)
                {
                    // Clearing Content first detaches the element from the window. A WPF element
                    // can have only one logical parent, so it could not otherwise become the
                    // ScrollViewer's content.
                    finestra.Content = null;
                    finestra.Content = new ScrollViewer
                    {
                        VerticalScrollBarVisibility   = ScrollBarVisibility.Auto,
                        HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                        Content = vecchioContenuto
                    };
                }
                finestra.Height = Math.Max(300, work.Height - 24);
            }

            if (finestra.Width > work.Width - 24)
                finestra.Width = Math.Max(320, work.Width - 24);

            if (finestra.Left < work.Left) finestra.Left = work.Left;
            if (finestra.Top  < work.Top)  finestra.Top  = work.Top;
            // Right and bottom are clamped after left and top, and Math.Max keeps the left or top
            // edge visible. For example, a work area Right of 1920, Width 800 and Left 1500 gives
            // Left 1120.
            if (finestra.Left + finestra.Width  > work.Right)  finestra.Left = Math.Max(work.Left, work.Right  - finestra.Width);
            if (finestra.Top  + finestra.Height > work.Bottom) finestra.Top  = Math.Max(work.Top,  work.Bottom - finestra.Height);
        };
    }
}
