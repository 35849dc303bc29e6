/*
 * Keeps a single selected tag and at most one open SwipeView. Starting a swipe closes the
 * previously opened view and selects the swiped row, and a selection change selects the new row;
 * in both cases IsSelected is cleared on the old one.
 */
using Microsoft.Maui.Controls;
using Belbeza.Views;
using Belbeza.Models;
using Belbeza.Utils;
using Newtonsoft.Json.Linq;

namespace Belbeza.ViewModels
{
    // this class is for UI
    public class ScanTagDataListViewDir
    {
        private ScanTagDataListViewModel viewModel;
        /// <summary>
        /// The view opened last; it is closed when a different one starts swiping.
        /// </summary>
        private SwipeView lastSwipeView = null;

        public ScanTagDataListViewDir(ScanTagDataListViewModel vm)
        {
            viewModel = vm;
        }

        // Event handler for when a SwipeView is swiped open
        public void swipeViewSwipeStarted(SwipeView swipeView)
        {
            // Close the previously opened SwipeView
            if ((lastSwipeView != null) && swipeView != lastSwipeView)
            {
                lastSwipeView.Close();
            }

            lastSwipeView = swipeView;

            // swipe invoker is selected
            ScanTagData thisTag = swipeView.BindingContext as ScanTagData;
            // isSameTag decides whether the selection changes; reselecting the current tag leaves
            // the flags alone.
            if (!thisTag.isSameTag(viewModel.SelectedTagData))
            {
                if (viewModel.SelectedTagData != null)
                {
                    viewModel.SelectedTagData.IsSelected = false;
                }

                viewModel.SelectedTagData = thisTag;

                viewModel.SelectedTagData.IsSelected = true;
            }
        }

        // Event handler for when user reselect the tag
        public void selectSelectionChanged(ScanTagData tag)
        {
            // if tag is null, do nothing
            if (tag == null) return;

            // selected tag is changed
            if (!tag.isSameTag(viewModel.SelectedTagData))
            {
                if (viewModel.SelectedTagData != null)
                {
                    viewModel.SelectedTagData.IsSelected = false;
                }

                viewModel.SelectedTagData = tag;

                viewModel.SelectedTagData.IsSelected = true;
            }
        }
    }
}
