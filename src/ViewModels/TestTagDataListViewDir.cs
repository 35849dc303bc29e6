/*
 * Holds page-level options and the swipe state for the test tag list, and turns a swipe on a list
 * item into a selection in TestTagDataListViewModel.
 */
using Microsoft.Maui.Controls;
using Belbeza.Models;

namespace Belbeza.ViewModels
{
    public class TestTagDataListViewDir
    {
        public bool autoQueueMode;
        public bool confirmQueueTag;
        public string searchByIrnText;
        public string searchByPaccText;
    
        private TestTagDataListViewModel viewModel;
        private SwipeView lastSwipeView; // the last iemview that are swiped open

        public TestTagDataListViewDir( TestTagDataListViewModel vm)
        {
            viewModel = vm;
            lastSwipeView = null;
        }

        /// <summary>
        /// Keeps at most one item swiped open: starting a swipe on another item closes the previous
        /// one. The swiped item's bound record then becomes the selection, and a binding context
        /// that is not TestTagData gives null, which clears the selection.
        /// </summary>
        public void swipeViewSwipeStarted(SwipeView swipeView)
        {
            if ( lastSwipeView != null && swipeView != lastSwipeView )
            {
                lastSwipeView.Close();
            }

            lastSwipeView = swipeView;

            var selectedTagData = swipeView.BindingContext as TestTagData; // use swipeViw to find selected item DataContext

            viewModel.SelectedTagData = selectedTagData;  // change ui color
        }
    }
}
