using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using CLIP.Model;
using CLIP.Properties;

namespace CLIP.View
{
    /// <summary>
    /// Rejects a class name that another row of the grid already has. A null value becomes a null
    /// name, which compares equal only to rows whose Name is null.
    /// </summary>
    public class ClassNameValidationRule : ValidationRule
    {
        private System.WeakReference _ItemList;
        private object _editedItem;
        public ClassNameValidationRule(ItemCollection itemList)
        {
            _ItemList = new System.WeakReference(itemList);
        }
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo, BindingExpressionBase owner)
        {
            // The row being edited is left out of the comparison.
            _editedItem = (owner as BindingExpression)?.DataItem;
            return Validate(value, cultureInfo);
        }
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            string name = value?.ToString();
            // If the grid's items have been collected, Target is null and this line throws.
            bool duplicatedName = (_ItemList.Target as ItemCollection).OfType<DefectPixelItem>().Any(x => x != _editedItem && x.Name == name);
            if (duplicatedName)
                return new ValidationResult(false, Resources.Warning_Message_Invalid_Non_Unique_Name_Entered);

            return new ValidationResult(true, null);
        }
    }

    /// <summary>
    /// Accepts only integers from 0 to 255 that no other row already uses. Type is checked first,
    /// then range, then uniqueness. For example, "300" fails the range check, and "12" fails if
    /// another row already holds 12.
    /// </summary>
    public class PixelValueValidationRule : ValidationRule
    {
        private System.WeakReference _ItemList;
        private object _editedItem;
        public PixelValueValidationRule(ItemCollection itemList)
        {
            _ItemList = new System.WeakReference(itemList);
        }
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo, BindingExpressionBase owner)
        {
            // The row being edited is left out of the comparison.
            _editedItem = (owner as BindingExpression)?.DataItem;
            return Validate(value, cultureInfo);
        }
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            var typeError = !int.TryParse(value?.ToString(), out int valueInt);
            var itemList = (_ItemList.Target as ItemCollection).OfType<DefectPixelItem>();
            if (typeError)
                return new ValidationResult(false, Resources.Warning_Message_Invalid_Type_Pixel_Entered);

            if((0 > valueInt) || (255 < valueInt))
                return new ValidationResult(false, Resources.Warning_Message_Invalid_Range_Pixel_Entered);

            if(itemList.Any(x => x != _editedItem && x.Value == valueInt))
                return new ValidationResult(false, Resources.Warning_Message_Invalid_Non_Unique_Pixel_Entered);

            return new ValidationResult(true, null);
        }
    }

    /// <summary>
    /// A background pixel may only be 0 or 255. Any other integer, and any text that is not an
    /// integer, is rejected.
    /// </summary>
    public class BackGroundValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            var valueInt = 0;
            if (!int.TryParse(value?.ToString(), out valueInt))
                return new ValidationResult(false, Resources.Warning_Message_Invalid_Type_Pixel_Entered);

            switch (valueInt)
            {
                case 0:
                case 255:
                    return new ValidationResult(true, null);
                default:
                    return new ValidationResult(false, Resources.Warning_Message_Invalid_Background_Pixel_Entered);
            }

        }
    }
}
