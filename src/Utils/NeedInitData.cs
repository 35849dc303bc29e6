/*
 * initData is meant for rebuilding derived members after an object is loaded.
 */
namespace Belbeza.Utils
{
    public interface NeedInitData
    {
        void initData();
    }
}
