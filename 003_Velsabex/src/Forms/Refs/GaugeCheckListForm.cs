/*
 * List form for GaugesCheckModel records that adds nothing to BaseListForm and passes its options
 * straight through.
 */
using Velsabex.Controls;
using JalriTo.Laboratory;

namespace Velsabex.Forms.Refs;

public class GaugeCheckListForm(BaseListFormOptions<GaugesCheckModel> options) : BaseListForm<GaugesCheckModel>(options);
