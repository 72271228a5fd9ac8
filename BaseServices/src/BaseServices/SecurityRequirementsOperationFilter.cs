/*
 * Marks each Swagger operation whose action method carries Authorize attributes as needing the
 * "oauth2" security scheme, with the attributes' distinct policy names listed as its scopes.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace BaseServices
{
    public class SecurityRequirementsOperationFilter : IOperationFilter
    {
        public void Apply(OpenApiOperation operation, OperationFilterContext context)
        {
            // Only attributes on the method itself are read, not those on its controller;
            // operations without any keep their Security unchanged.
            var policies = context.MethodInfo.GetCustomAttributes(true).OfType<AuthorizeAttribute>().Select(attr => attr.Policy).Distinct();

            if (policies.Any())
            {
                var oAuthScheme = new OpenApiSecurityScheme
                {
                    Reference = new OpenApiReference { Type = ReferenceType.SecurityScheme, Id = "oauth2" }
                };

                operation.Security = new List<OpenApiSecurityRequirement>
                {
                    new OpenApiSecurityRequirement { [ oAuthScheme ] = policies.ToList() }
                };
            }
        }
    }
}
