// The model files rely on these namespaces without naming them.
global using System.ComponentModel;
global using System.ComponentModel.DataAnnotations;
global using System.ComponentModel.DataAnnotations.Schema;
global using JalriTo.Attributes;
global using Schema = System.ComponentModel.DataAnnotations.Schema;
