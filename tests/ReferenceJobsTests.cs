using System.ComponentModel.DataAnnotations;
using JalriTo;
using JalriTo.Documents;
using JalriTo.Fgis;
using JalriTo.Laboratory;
using JalriTo.Parameters;
using JalriTo.Sign;
using JalriTo.Vehicle;
using Velsabex.Services;
using Velsabex.Utils;
using Xunit;

namespace Velsabex.Tests;

/// <summary>A laboratory with an address and a lane, made once through the program's services.</summary>
public static class Seed
{
    private static (int Id, int AddressId, int LaneId, int CustomerId)? _lab;
    private static int _n = (int)(DateTime.Now.Ticks / 10_000_000 % 100_000_000);

    /// <summary>A number no other caller of this run gets.</summary>
    public static int Next() => Interlocked.Increment(ref _n);

    public static (int Id, int AddressId, int LaneId, int CustomerId) Laboratory() => _lab ??= NewLaboratory();

    public static (int Id, int AddressId, int LaneId, int CustomerId) NewLaboratory()
    {
        var n = Next();
        var customer = Id(new CustomerModel { Name = "ООО Лаб " + n, BossBasis = "Устава" });
        var lab = Id(new LaboratoryModel { Name = "Лаборатория " + n, CustomerId = customer, LicenseNo = "RA.RU." + n });
        var address = Id(new LaboratoryAddressModel { LaboratoryId = lab, Name = "Адрес " + n, Address1 = "Москва" });
        return (lab, address, Id(new LaboratoryLaneModel { LaboratoryAddressId = address, Name = "Линия " + n }), customer);
    }

    /// <summary>Inserts the record through the service the program uses for its model.</summary>
    public static int Id<T>(T record) where T : BaseModel =>
        record.Id = UiExts.GetCrudService<T>().InsertAsync(record).GetAwaiter().GetResult();

    public static T Get<T>(int id) where T : BaseModel => UiExts.GetCrudService<T>().GetAsync(id).GetAwaiter().GetResult()!;

    /// <summary>A brand, model, category and frame.</summary>
    public static VehicleFrameModel Frame(string category = "M1")
    {
        var n = Next();
        var brand = Id(new VehicleBrandModel { Name = "Марка " + n });
        var model = Id(new VehicleModelModel { BrandId = brand, Name = "Модель " + n });
        var cat = Id(new VehicleCategoryModel { Code = category, Name = category });
        var engine = Id(new VehicleEngineModel { BrandId = brand, Name = "Двигатель " + n });
        var frame = new VehicleFrameModel { Name = "Кузов " + n, ModelId = model, CategoryId = cat, EngineId = engine };
        Id(frame);
        return Get<VehicleFrameModel>(frame.Id);
    }
}

[Collection("Program")]
public class ReferenceJobsTests
{
    [Fact]
    public void J04_Customers_AreKeptWithTheirBankDetails()
    {
        var customers = UiExts.GetCrudService<CustomerModel>();
        var id = Seed.Id(new CustomerModel { Name = "ООО Ромашка", Inn = "7707083893", BossBasis = "Устава", BankBik = "044525225" });
        var customer = Seed.Get<CustomerModel>(id);
        customer.BankName = "Сбербанк";
        Assert.True(customers.UpdateAsync(customer).GetAwaiter().GetResult());
        Assert.Equal("Сбербанк", Seed.Get<CustomerModel>(id).BankName);
        Assert.Contains(customers.GetListAsync("x.Inn = @inn", new { inn = "7707083893" }).GetAwaiter().GetResult(), c => c.Id == id);
    }

    [Fact]
    public void J07_LaboratoryPolicy_HidesAndRefusesOtherLaboratories()
    {
        var mine = Seed.Laboratory();
        var other = Seed.NewLaboratory();
        var user = Program.CurrentUser!;
        var restricted = new UserModel { Id = user.Id, Login = user.Login, Roles = user.Roles, Laboratories = [mine.Id] };
        Program.CurrentUser = restricted;
        try
        {
            var addresses = UiExts.GetCrudService<LaboratoryAddressModel>();
            var seen = addresses.GetListAsync().GetAwaiter().GetResult();
            Assert.Contains(seen, a => a.Id == mine.AddressId);
            Assert.DoesNotContain(seen, a => a.Id == other.AddressId);
            Assert.Null(addresses.GetAsync(other.AddressId).GetAwaiter().GetResult());
            var moved = Seed.Get<LaboratoryAddressModel>(mine.AddressId);
            moved.LaboratoryId = other.Id;
            Assert.Throws<UnauthorizedAccessException>(() => addresses.UpdateAsync(moved).GetAwaiter().GetResult());
            Assert.Throws<UnauthorizedAccessException>(() => Seed.Id(new LaboratoryAddressModel { LaboratoryId = other.Id, Name = "Чужой", Address1 = "Тверь" }));
        }
        finally
        {
            Program.CurrentUser = user;
        }
    }
}
