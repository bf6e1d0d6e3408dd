/*
 * Contract for a view model that holds a settable list of DefectPixelItem entries and can add a
 * new entry to it.
 */
using CLIP.Model;
using System.Collections.Generic;

namespace CLIP.Interfaces
{
    /// <summary>
    /// 生陷影像多類型時使用
    /// </summary>
    public interface IMultiClassDefectSetViewModel
    {
        List<DefectPixelItem> DefectPixelTable { get; set; }
        /// <summary>
        /// 新增多影像缺陷
        /// </summary>
        void AddDefectPixelItem();
    }
}
