/*
 * An EF Core context that holds order groups and the lookups that limit them to one application
 * id. OrderForms and FindOrderAsync filter by application first, and FindOrderFormAsync builds on
 * FindOrderAsync. The model setup auto-includes forms, line items and payments, so every loaded
 * order arrives with its whole tree. A lookup that finds nothing throws an Exception whose message
 * is a fixed key such as orderNotFound.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.BaseOrderService.Business;

public class BaseOrderDbContext : DbContext
{
    public BaseOrderDbContext(DbContextOptions<BaseOrderDbContext> options) : base(options)
    {
    }

    public DbSet<OrderGroup> Orders { get; set; }

    /// <summary>
    /// Flattens to the forms of every order of the application; callers chain SelectMany on it to
    /// reach line items or payments.
    /// </summary>
    public IQueryable<OrderForm> OrderForms(Guid applicationId) =>
        Orders.Where(o => o.ApplicationId == applicationId).SelectMany(o => o.OrderForms);

    /// <summary>
    /// A set id wins and orderNumber is ignored; only a null id matches on orderNumber. With no
    /// ordering, shared order numbers give an unspecified match.
    /// </summary>
    public async Task<OrderGroup> FindOrderAsync(Guid applicationId, Guid? id, string orderNumber = null) =>
        await Orders.FirstOrDefaultAsync(o => o.ApplicationId == applicationId && (id.HasValue ? o.Id == id : o.OrderNumber == orderNumber))
        ?? throw new Exception("orderNotFound");

    /// <summary>
    /// The form is searched in memory among the order's auto-included forms, so a wrong order id
    /// throws orderNotFound before the form is checked.
    /// </summary>
    public async Task<OrderForm> FindOrderFormAsync(Guid applicationId, Guid orderId, Guid orderFormId) =>
        (await FindOrderAsync(applicationId, orderId)).OrderForms.FirstOrDefault(f => f.Id == orderFormId)
        ?? throw new Exception("orderFormNotFound");

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // These are required relationships with no back navigation, so EF keeps the parent keys as
        // shadow properties and by default cascades a parent's delete to its children.
        modelBuilder.Entity<OrderGroup>().HasMany(o => o.OrderForms).WithOne().IsRequired();
        modelBuilder.Entity<OrderForm>().HasMany(f => f.LineItems).WithOne().IsRequired();
        modelBuilder.Entity<OrderForm>().HasMany(f => f.Payments).WithOne().IsRequired();
        // AutoInclude makes every query on these entities load the collections, which the
        // in-memory searches over forms and payments depend on.
        modelBuilder.Entity<OrderGroup>().Navigation(o => o.OrderForms).AutoInclude();
        modelBuilder.Entity<OrderForm>().Navigation(f => f.LineItems).AutoInclude();
        modelBuilder.Entity<OrderForm>().Navigation(f => f.Payments).AutoInclude();
    }

    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
    {
        // Every decimal property, such as OrderPayment.Amount, is stored and compared as a double,
        // so digits beyond double precision are lost.
        configurationBuilder.Properties<decimal>().HaveConversion<double>();
    }
}
