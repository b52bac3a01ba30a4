// Stand-in for ReactiveUI.Fody (not served here): the [Reactive] attribute and a Fody weaver that makes
// each [Reactive] auto-property's setter call ReactiveUI's RaiseAndSetIfChanged.
using System;
using System.Collections.Generic;
using System.Linq;
using Fody;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;

namespace ReactiveUI.Fody.Helpers
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReactiveAttribute : Attribute { }
}

public class ModuleWeaver : BaseModuleWeaver
{
    const string Attribute = "ReactiveUI.Fody.Helpers.ReactiveAttribute";

    public override IEnumerable<string> GetAssembliesForScanning() { yield return "ReactiveUI"; }

    /// <summary>
    /// Only [Reactive] is woven in this stub; ReactiveUI.Fody also defines and weaves
    /// [ObservableAsProperty] properties.
    /// </summary>
    public override void Execute()
    {
        var raise = ModuleDefinition.ImportReference(FindTypeDefinition("ReactiveUI.IReactiveObjectExtensions")
            .Methods.Single(m => m.Name == "RaiseAndSetIfChanged"));
        foreach (var property in ModuleDefinition.GetTypes().SelectMany(t => t.Properties))
        {
            var attribute = property.CustomAttributes.FirstOrDefault(a => a.AttributeType.FullName == Attribute);
            if (attribute == null) continue;
            property.CustomAttributes.Remove(attribute);
            var field = property.DeclaringType.Fields.Single(f => f.Name == $"<{property.Name}>k__BackingField");
            var call = new GenericInstanceMethod(raise);
            call.GenericArguments.Add(property.DeclaringType);
            call.GenericArguments.Add(property.PropertyType);
            var body = property.SetMethod.Body;
            body.Instructions.Clear();
            var il = body.GetILProcessor();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldflda, field);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Ldstr, property.Name);
            il.Emit(OpCodes.Call, call);
            il.Emit(OpCodes.Pop);
            il.Emit(OpCodes.Ret);
            body.OptimizeMacros();
        }
        var self = ModuleDefinition.AssemblyReferences.FirstOrDefault(r => r.Name == "ReactiveUI.Fody");
        if (self != null) ModuleDefinition.AssemblyReferences.Remove(self);
    }
}
