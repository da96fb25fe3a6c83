/*
 * Flat row that links a staff plan entry and its type to the FGIS employee, position and function,
 * each given by id and name.
 */
using JalriTo.Laboratory;

namespace JalriTo;


public class FgisEmployeeRoleFunctionModel
{
    public int StaffId { get; set; }
    public StaffPlanType StaffType { get; set; }
    public int EmployeeFgisId { get; set; }
    public string EmployeeFgisName { get; set; }
    public int PositionFgisId { get; set; }
    public string PositionFgisName { get; set; }
    public int FunctionFgisId { get; set; }
    public string FunctionFgisName { get; set; }
}
