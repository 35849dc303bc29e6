/*
 * Turns the coring line list's gestures into row state: a tap keeps one row selected, a drag marks
 * the dragged row and the drop place and moves the row through CoreTagDataListViewModel.moveTag,
 * and a scroll up trims the extra cored rows loaded by a pull.
 */
using System.Collections;
using Microsoft.Maui.Controls;
using Belbeza.Models;
using Belbeza.Views;

namespace Belbeza.ViewModels
{
    // this class is for UI
    public class CoreTagDataListViewDir
    {
        private CollectionView listView;
        private CoreTagDataListViewModel viewModel;
        private CoreTagData selectedTag;
        private CoreTagData draggedTag;

        public CoreTagDataListViewDir(CollectionView collectionView, CoreTagDataListViewModel vm)
        {
            listView = collectionView;
            viewModel = vm;
        }

        /// <summary>
        /// The tapped row shows its view and delete icons; the row selected before hides them.
        /// </summary>
        public void itemSelected(CoreTagData tag)
        {
            if (tag == null || tag == selectedTag)
            {
                return;
            }
            if (selectedTag != null)
            {
                selectedTag.IsSelected = false;
            }
            selectedTag = tag;
            selectedTag.IsSelected = true;
        }

        public void dragDropDragStarted(CoreTagData tag)
        {
            draggedTag = tag;
            if (draggedTag != null)
            {
                draggedTag.IsBeingDragged = true;
            }
        }

        /// <summary>
        /// A row dragged down from above the target is dropped below it, one dragged up from below
        /// is dropped above it; the mark shows that place. Positions are those of the shown list.
        /// </summary>
        public void dragDropDragOver(CoreTagData tag, double y)
        {
            IList rows = listView.ItemsSource as IList;
            if (tag == null || draggedTag == null || tag == draggedTag || rows == null)
            {
                return;
            }
            bool fromAbove = rows.IndexOf(draggedTag) < rows.IndexOf(tag);
            tag.IsBeingDraggedOverFromAbove = fromAbove;
            tag.IsBeingDraggedOverFromBelow = !fromAbove;
        }

        public void dragDropDragLeave(CoreTagData tag)
        {
            if (tag != null)
            {
                tag.IsBeingDraggedOverFromAbove = false;
                tag.IsBeingDraggedOverFromBelow = false;
            }
        }

        public void dragDropDropTo(CoreTagData tag)
        {
            dragDropDragLeave(tag);
            viewModel.moveTag(draggedTag, tag);
        }

        public void dragDropDropCompleted()
        {
            if (draggedTag != null)
            {
                draggedTag.IsBeingDragged = false;
                draggedTag = null;
            }
        }

        /// <summary>
        /// Scrolling up (a negative delta) trims the extra cored rows; the list is shown again when
        /// rows were removed.
        /// </summary>
        public void listViewScrolled(int indexTopVisibleItem, int indexBottomVisibleItem, double verticalDelta)
        {
            if (verticalDelta >= 0)
            {
                return;
            }
            int nTags = viewModel.TagDataList.Count;
            viewModel.removeExtraCoreTagsAfterScrollUp(indexTopVisibleItem, indexBottomVisibleItem);
            if (viewModel.TagDataList.Count < nTags)
            {
                CoreTagPage.refreshListView();
            }
        }
    }
}
