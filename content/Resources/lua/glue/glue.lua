-- The glue screen's frame (addons/glue/GlueScreen).
function OnLoad(self)
    print("glue screen open")
end
