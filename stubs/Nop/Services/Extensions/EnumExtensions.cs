// Stand-in for nopCommerce's Nop.Services: the enum-to-select-list helper.
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Nop.Services.Extensions;

public static class EnumExtensions
{
    /// <summary>
    /// Builds a select list of the enum's values (value: the number, text: the name).
    /// </summary>
    /// <param name="markCurrentAsSelected">True to select <paramref name="enumObj"/>.</param>
    /// <param name="valuesToExclude">Numeric values to leave out.</param>
    public static Task<SelectList> ToSelectListAsync<TEnum>(this TEnum enumObj, bool markCurrentAsSelected = true,
        int[] valuesToExclude = null) where TEnum : struct, Enum
    {
        var items = Enum.GetValues<TEnum>()
            .Select(value => new SelectListItem { Value = Convert.ToInt32(value).ToString(), Text = value.ToString() })
            .Where(item => valuesToExclude == null || !valuesToExclude.Contains(int.Parse(item.Value)))
            .ToList();

        var selectedValue = markCurrentAsSelected ? Convert.ToInt32(enumObj).ToString() : null;

        return Task.FromResult(new SelectList(items, nameof(SelectListItem.Value), nameof(SelectListItem.Text), selectedValue));
    }
}
