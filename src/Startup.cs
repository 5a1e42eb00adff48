/*
 * Registers the controllers, API versioning, a SQLite-backed database context and the order
 * services, then builds the request pipeline. Configure runs once at startup and receives the
 * database context through the registrations made in ConfigureServices.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.EntityFrameworkCore;
using GALREVAN.BaseOrderService.Business;
using GALREVAN.Framework.Logging;


namespace GALREVAN.BaseOrder.Apis
{
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }


        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddControllers();
            services.AddApiVersioning();
            // Reads the connection string named BaseOrder from configuration. The context is
            // registered per request, so scoped services resolved in the same request get the same
            // instance.
            services.AddDbContext<BaseOrderDbContext>(options => options.UseSqlite(Configuration.GetConnectionString("BaseOrder")));
            services.AddScoped<IOrderService, OrderService>();
            services.AddScoped<IBaseOrderLineItemService, BaseOrderLineItemService>();
            services.AddMediatR(config => config.RegisterServicesFromAssembly(typeof(Startup).Assembly));
            services.AddSingleton<ILoggingService, LoggingService>();
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env, BaseOrderDbContext db)
        {
            // Creates the database and schema from the model if they do not exist yet, without
            // migrations. An existing database is left unchanged even if the model has changed.
            db.Database.EnsureCreated();

            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }

            app.UseHttpsRedirection();

            // Routing must come before authorization and endpoints so that authorization can see
            // which endpoint was matched.
            app.UseRouting();

            app.UseAuthorization();

            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
            });
        }
    }
}
